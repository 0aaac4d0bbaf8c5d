/*
 * Serves telemetry values during a replay from a semicolon-separated file, indexed by the replay
 * service's current frame. InitializeInScene reads the file path from the context, subscribes to
 * the global telemetry service, loads every row into timeLine and fills the frames between
 * recorded rows. It then reports ready even when the file is missing or unreadable. The getters
 * look up timeLine by telemetry header and current replay index; FinalizeInScene unsubscribes and
 * releases the file.
 */
using TellaDor;using TellaDor.Configuration;using TellaDor.Logging;using TellaDor.Services;using TellaDor.Services.Telemetry;using System;using System.Collections.Generic;using System.Globalization;using System.IO;using System.Linq;using UnityEngine;using Zenject;public class ReplayTelemetryService:ITelemetryService{
[Inject]ISceneReplayService replayService;[Inject]TellaDor.Exceptions.IErrorHandler errorHandler;[Inject]IContextService context;
/// <summary>
/// timeLine maps a column header to a frame index and then to a value; values are parsed with
/// Spanish culture, so a comma is the decimal separator.
/// </summary>
[Inject]IGlobalTelemetryService _globalTelemetryService;static CultureInfo cultureInfo=new CultureInfo("es-ES");Dictionary<string,Dictionary<int,float>>timeLine=new Dictionary<string,Dictionary<int,float>>();
StreamReader reader;FileStream stream;bool hasTelemetryFile;public string ServiceName=>GetType().ToString();public bool IsServiceReady{get;private set;}public event ServiceReady OnServiceReady;public event ServiceInitializationFailed OnServiceFailed;
public void InitializeInScene(IExerciseConfiguration exerciseConfiguration){
string telemetryFilePath=null;try{telemetryFilePath=context.GetVariableValue<string>(ContextParamKeys.PARAM_TELEMETRY_FILE);}catch(Exception e){Debug.Log(e.Message);
// Any read failure, including an empty file, clears hasTelemetryFile.
OnServiceFailed?.Invoke(this,FatalErrors.InstallationError,ErrorSeverity.Critical,e.Message);}_globalTelemetryService.SubscribeTelemetryService(this);if(File.Exists(telemetryFilePath)){hasTelemetryFile=true;try{OpenTelemetryFile(telemetryFilePath);ReadTelemetryFile();
}catch(Exception e){hasTelemetryFile=false;Debug.LogError($"File [{telemetryFilePath}] not found after decompress operation\n {e.Message}");}}else{hasTelemetryFile=false;string replayFilePath=context.GetVariableValue<string>(ContextParamKeys.PARAM_REPLAY_FILE);
Debug.LogError($"Telemetry file [{telemetryFilePath}] not found of replay [{replayFilePath}]");}IsServiceReady=true;OnServiceReady?.Invoke(this);}
public void FinalizeInScene(){_globalTelemetryService.UnsubscribeTelemetryService();timeLine.Clear();timeLine=null;if(ObjectUtil.IsNotNull(stream)){stream.Close();
}if(ObjectUtil.IsNotNull(reader)){reader.Close();}}
public void OnExerciseEndInScene(){}void OpenTelemetryFile(string path){stream=new FileStream(path,FileMode.Open);reader=new StreamReader(stream);}
void ReadTelemetryFile(){timeLine=new Dictionary<string,Dictionary<int,float>>();var split=reader.ReadLine().Split(';');BuildFirstLine(split);var keys=timeLine.Keys.ToList();
// The last column of each data row is its frame number, and values must follow the header's column
// order.
var timeStamps=new List<int>();while(!reader.EndOfStream){split=reader.ReadLine().Split(';');int stamp=int.Parse(split[split.Length-1]);timeStamps.Add(stamp);BuildLine(split,keys,stamp);}
FinishTelemetryTimeLine(keys,timeStamps);keys.Clear();timeStamps.Clear();}
/// <summary>
/// Columns 0 to 3 and the last column are not telemetry values.
/// </summary>
void BuildFirstLine(string[] split){for(int i=4;i<split.Length-1;++i)timeLine[split[i]]=new Dictionary<int,float>();}
/// <summary>
/// A value that fails to parse is stored as 0.
/// </summary>
void BuildLine(string[] split,List<string> keys,int index){int keyIndex=0;for(int i=4;i<split.Length-1;++i){float.TryParse(split[i],NumberStyles.Float,cultureInfo,out float value);
timeLine[keys[keyIndex++]][index]=value;}}
/// <summary>
/// Frames before the first recorded one read 0. Example: a first stamp of 3 sets frames 0, 1 and 2
/// to 0.
/// </summary>
void FinishTelemetryTimeLine(List<string> keys,List<int> timeStamps){int current=timeStamps[0];for(int i=0;i<timeStamps[0];++i)foreach(var key in keys)timeLine[key][i]=0.0f;
// Frames strictly between two stamps are filled by blending from the earlier row toward the later
// one, with the fraction taken from MathUtils.Scale.
for(int i=1;i<timeStamps.Count;i++){while(current<timeStamps[i]){current++;foreach(var key in keys){float targetA=timeLine[key][timeStamps[i-1]];
// Gear shift is not blended: each filled frame takes the later row's value. Example: gear 2 at
// frame 10 and gear 3 at frame 14 gives 3 for frames 11 to 13.
float targetB=timeLine[key][timeStamps[i]];float t=MathUtils.Scale(current,timeStamps[i-1],timeStamps[i],0.0f,1.0f);if(key.Equals(TelemetryId.GearShift.Header))timeLine[key][current]=targetB;
else timeLine[key][current]=Mathf.Lerp(targetA,targetB,t);}}}
// The last recorded row ends the replay, unless the scene loaded a longer one.
replayService.LastReplayIndex=Math.Max(replayService.LastReplayIndex,current);while(current<replayService.LastReplayIndex){current++;foreach(var key in keys)timeLine[key][current]=timeLine[key][current-1];}}
/// <summary>
/// The dictionary indexer throws when the header or the current frame is absent; TryGetValue
/// instead returns false with -1.
/// </summary>
public float GetValue(TelemetryId id){if(ObjectUtil.IsNotNull(replayService))return timeLine[id.Header][replayService.CurrentReplayIndex];return 0.0f;}
public bool TryGetValue(TelemetryId id,out float value){if(timeLine.TryGetValue(id.Header,out var valuesByFrame)){if(valuesByFrame.TryGetValue(replayService.CurrentReplayIndex,out value))return true;}
value=-1.0f;return false;}
public bool ContainsId(TelemetryId id){return ObjectUtil.IsNotNull(replayService)&&timeLine.ContainsKey(id.Header);}
public bool ExistsTelemetryInfo(){return hasTelemetryFile;}}
