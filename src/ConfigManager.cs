/*
 * Plain data classes filled by JSON deserialization of the client configuration file, with
 * Configuration as the root object. Configuration nests renderer, app, device, campaign, user-app,
 * registry-option, position and worktime data. Position carries two ConfigPosManager setting sets
 * and a DisplayDs. None of these types has behavior, and among the code shown only App.Version is
 * read, by the registry version writer.
 */
using System;
using System.Collections.Generic;

public class Renderer
{
    public string CurrentPath { get; set; }
}

public class App
{
    /// <summary>
    /// RegistryAccess.SetAppVersion logs and writes nothing when this is null or empty. Otherwise
    /// it copies the value into the user's registry as AppVersion.
    /// </summary>
    public string Version { get; set; }
    public string PowerSaverId { get; set; }
}

/// <summary>
/// Root type produced by GetJson.GetClientConfiguration. Properties missing from the JSON keep
/// their defaults: null for the object and list properties and 0 for the int ones.
/// </summary>
public class Configuration
{
    public Renderer Renderer { get; set; }
    public int IntroSignal { get; set; }
    public int LiftEvent { get; set; }
    public App App { get; set; }
    public Device Device { get; set; }
    public List<Campaign> CampaignsData { get; set; }
    public List<UserApp> UserApps { get; set; }
    public int RenderError { get; set; }
    public int ErrorScript { get; set; }
    public UserRegistry UserRegistry { get; set; }
    public int WillQuit { get; set; }
    public int WindowsCommand { get; set; }
    public Position Position { get; set; }
    public Worktime Worktime { get; set; }
}

/// <summary>
/// Holds the same first eight settings as ConfigPosManager, without the SMS, alarm, siren, geofence
/// and network fields.
/// </summary>
public class ConfigManager
{
    public bool EventSimRemoval { get; set; }
    public bool MediaOn { get; set; }
    public bool MediaSoundOn { get; set; }
    public bool CapturePhoto { get; set; }
    public bool AppGuardMode { get; set; }
    public string Pin { get; set; }
    public bool EmailSend { get; set; }
    public int EmailFreq { get; set; }
}

/// <summary>
/// Per-position settings. Position uses this type for both its Manager and NoManager properties, so
/// the two share one shape.
/// </summary>
public class ConfigPosManager
{
    public bool EventSimRemoval { get; set; }
    public bool MediaOn { get; set; }
    public bool MediaSoundOn { get; set; }
    public bool CapturePhoto { get; set; }
    public bool AppGuardMode { get; set; }
    public string Pin { get; set; }
    public bool EmailSend { get; set; }
    public int EmailFreq { get; set; }
    public bool SmsSend { get; set; }
    public int SmsFreq { get; set; }
    public bool EventPowerRemoval { get; set; }
    public int AlarmDelay { get; set; }
    public bool EventWarningPower { get; set; }
    public string EventWarningPowerN { get; set; }
    public int EventWarningPowerX { get; set; }
    public bool EventHeadphonesRemoval { get; set; }
    public bool EventLostWiFi { get; set; }
    public bool SirenSoundEnabled { get; set; }
    public string SirenSoundTone { get; set; }
    public bool SirenVibration { get; set; }
    public int AutoArmDelay { get; set; }
    public bool SoftSensorDetection { get; set; }
    public bool AppGuardLockedSettings { get; set; }
    public bool AppGuardLockedGooglePlay { get; set; }
    public bool AutoArmMode { get; set; }
    public string EmailAddress1 { get; set; }
    public string EmailAddress2 { get; set; }
    public string EmailAddress3 { get; set; }
    public string EmailAddress4 { get; set; }
    public string EmailAddress5 { get; set; }
    public bool GeoFenceAlarm { get; set; }
    public string GeoFenceUUID { get; set; }
    public int MulticastMode { get; set; }
    public bool KeepWiFiAlways { get; set; }
    public int ScreenBrightness { get; set; }
}

public class DisplayDSData
{
    public string ScreenOrientation { get; set; }
    public string Pin { get; set; }
}

/// <summary>
/// TIMEZONE is an int. Every WorktimeData field is kept as a raw string and is not parsed or
/// validated here.
/// </summary>
public class Worktime
{
    public int TIMEZONE { get; set; }
    public List<WorktimeData> WORKTIME { get; set; }
}

public class WorktimeData
{
    public string LOCATIONID { get; set; }
    public string WORKTIMETYPE { get; set; }
    public string STARTTIME { get; set; }
    public string ENDTIME { get; set; }
    public string STARTDATE { get; set; }
    public string ENDDATE { get; set; }
    public string RECURWEEKDAY { get; set; }
    public string RECURYEAR { get; set; }
}

/// <summary>
/// The DisplayDSData property is typed DisplayDs, the class declared with the logger, not the
/// DisplayDSData class defined above.
/// </summary>
public class Position
{
    public ConfigPosManager Manager { get; set; }
    public ConfigPosManager NoManager { get; set; }
    public DisplayDs DisplayDSData { get; set; }
    public string SCID { get; set; }
}

/// <summary>
/// Holds uninstall strings as they appear in the configuration. The registry-driven uninstall flow
/// builds its commands from registry values instead of from these.
/// </summary>
public class UserApp
{
    public string Name { get; set; }
    public string UninstallCommand { get; set; }
    public string QuietUninstall { get; set; }
}

public class UserRegistry
{
    public QuickActions QuickActions { get; set; }
}

public class QuickActions
{
    public bool QuickActionsWiFiUnpinned { get; set; }
    public bool QuickActionsMobileHotspotUnpinned { get; set; }
    public bool QuickActionsAirplaneModeUnpinned { get; set; }
}

/// <summary>
/// ScreenWidth and ScreenHeight are ints, and every other device field is a string.
/// </summary>
public class Device
{
    public string SCID { get; set; }
    public string SKU { get; set; }
    public string Fixture { get; set; }
    public string Position { get; set; }
    public string Tag { get; set; }
    public string LocationID { get; set; }
    public string LocationKey { get; set; }
    public string Model { get; set; }
    public string Brand { get; set; }
    public int ScreenWidth { get; set; }
    public int ScreenHeight { get; set; }
}

/// <summary>
/// Campaign status is kept as three independent booleans, so any combination of Downloaded, Failed
/// and Validated can be deserialized.
/// </summary>
public class Campaign
{
    public int Id { get; set; }
    public bool Downloaded { get; set; }
    public bool Failed { get; set; }
    public bool Validated { get; set; }
}
