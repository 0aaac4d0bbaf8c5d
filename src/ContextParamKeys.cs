/// <summary>
/// Holds the string keys used to read context variables, together with the authentication type
/// codes.
/// </summary>
public class ContextParamKeys
{
    /// <summary>
    /// Codes are explicit, from 1 to 14, so the numbers stay stable if members are reordered; no
    /// member is 0, so default(AuthenticationType) matches none of them.
    /// </summary>
    public enum AuthenticationType
    {
        BIOMETRY = 1,
        ID = 2,
        BIOMETRY_AND_ID = 3,
        NO_AUTH_INS = 4,
        BIOMETRY_NO_AUTH_INS = 5,
        ID_NO_AUTH_INS = 6,
        BIOMETRY_AND_ID_NO_AUTH_INS = 7,
        EMAIL = 8,
        NONE = 9,
        BIOMETRY_AND_EMAIL=10,
        EMAIL_NO_AUTH_INS = 11,
        BIOMETRY_AND_EMAIL_NO_AUTH_INS = 12,
        CIP = 13,
        CIP_NO_AUTH_INS = 14
    }

    /// <summary>
    /// Lookups use these exact strings, so changing a value changes which context variable is read.
    /// </summary>
    public const string PARAM_AUTHENTICATION_TYPE = "Authentication_Type";
    public const string PARAM_EXERCISE_CONFIGURATION = "Exercise_Configuration";
    public const string PARAM_SIM_HWID = "Simulator_HWID";
    public const string PARAM_SIM_SERIAL_NUMBER = "Simulator_Serial_Number";
    public const string PARAM_SIM_IP = "Simulator_IP";
    public const string PARAM_SOCRATES_SESSIONID = "SessionID";
    public const string PARAM_SOCRATES_EXERCISEID = "ExerciseID";
    public const string PARAM_SESSION_STATUS = "Session_Status";
    public const string PARAM_EXERCISE_RESULTS = "ExerciseResults";
    public const string PARAM_SOCRATES_TMEXERCISE = "ExerciseType";
    public const string PARAM_BEGIN_SESSION_TIME = "SessionBeginTime";
    public const string PARAM_END_SESSION_TIME = "SessionEndTime";
    /// <summary>
    /// ReplayTelemetryService reads this only to name the replay in its missing-telemetry error.
    /// </summary>
    public const string PARAM_REPLAY_FILE = "ReplayFilePath";
    /// <summary>
    /// ReplayTelemetryService reads this key to locate the file it loads.
    /// </summary>
    public const string PARAM_TELEMETRY_FILE = "TelemetryFilePath";
    public const string PARAM_TM_FILE = "TMFilePath";
    public const string PARAM_REMOTE_SERIAL_NUMBER = "Remote_Serial_Number";
    public const string PARAM_REMOTE_IP = "Remote_IP";
    public const string PARAM_PPU_TOKENS = "Tokens";
    public const string PARAM_SESSION_INFO = "Session_Info";
    public const string PARAM_CENTER_NAME = "CenterName";
    public const string PARAM_STUDENT_NAME = "StudentName";
    public const string PARAM_TRANSMISSION_VEHICLE = "Transmission";
    public const string PARAM_ABS_ENABLED = "AbsEnabled";
    public const string PARAM_ASR_ENABLED = "AsrEnabled";
    public const string PARAM_ESP_ENABLED = "EspEnabled";
    public const string PARAM_4x4_ENABLED = "x4Enabled";
    public const string PARAM_TM_VERSION = "TMVersion";
}
