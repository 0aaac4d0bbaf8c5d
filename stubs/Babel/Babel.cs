// Stand-in for the Babel cabin board library (BabelSignal, BabelInput): named signals whose written values the board keeps.
using System.Collections.Generic;

public partial class BabelSignal
{
    static List<BabelSignal> all;
    public string Name { get; }
    BabelSignal(string name) { Name = name; (all ??= new List<BabelSignal>()).Add(this); }
    public static List<BabelSignal> GetAllSignals() => new List<BabelSignal>(all);
    public override string ToString() => Name;

    public static readonly BabelSignal SessionInfo = new BabelSignal("SessionInfo");
    public static readonly BabelSignal Transmission = new BabelSignal("Transmission");
    public static readonly BabelSignal AbsEnabled = new BabelSignal("AbsEnabled");
    public static readonly BabelSignal AsrEnabled = new BabelSignal("AsrEnabled");
    public static readonly BabelSignal EspEnabled = new BabelSignal("EspEnabled");
    public static readonly BabelSignal x4Enabled = new BabelSignal("x4Enabled");
}

public static partial class BabelInput
{
    static readonly Dictionary<BabelSignal, float> values = new Dictionary<BabelSignal, float>();
    static readonly Dictionary<BabelSignal, string> texts = new Dictionary<BabelSignal, string>();

    public static void SetButtonValue(BabelSignal signal, float value) => values[signal] = value;
    public static void SetValueChar(BabelSignal signal, string value) => texts[signal] = value;
    public static float GetAxisValue(BabelSignal signal) => values.TryGetValue(signal, out var v) ? v : 0f;
    public static bool GetButtonValue(BabelSignal signal) => GetAxisValue(signal) > 0.5f;
    public static string GetValueChar(BabelSignal signal) => texts.TryGetValue(signal, out var v) ? v : null;
}

namespace Babel.Messaging
{
    // The board's message layer; the program only imports its namespace.
    public static class BabelMessaging { }
}
