using System;
using System.Collections.Generic;

public class Renderer
{
    public string CurrentPath { get; set; }
}

public class App
{
    public string Version { get; set; }
    public string PowerSaverId { get; set; }
}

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

public class ConfigPosManager
{
    public bool EventSimRemoval { get; }
    public bool MediaOn { get; }
    public bool MediaSoundOn { get; }
    public bool CapturePhoto { get; }
    public bool AppGuardMode { get; }
    public string Pin { get; }
    public bool EmailSend { get; }
    public int EmailFreq { get; }
    public bool SmsSend { get; }
    public int SmsFreq { get; }
    public bool EventPowerRemoval { get; }
    public int AlarmDelay { get; }
    public bool EventWarningPower { get; }
    public string EventWarningPowerN { get; }
    public int EventWarningPowerX { get; }
    public bool EventHeadphonesRemoval { get; }
    public bool EventLostWiFi { get; }
    public bool SirenSoundEnabled { get; }
    public string SirenSoundTone { get; }
    public bool SirenVibration { get; }
    public int AutoArmDelay { get; }
    public bool SoftSensorDetection { get; }
    public bool AppGuardLockedSettings { get; }
    public bool AppGuardLockedGooglePlay { get; }
    public bool AutoArmMode { get; }
    public string EmailAddress1 { get; }
    public string EmailAddress2 { get; }
    public string EmailAddress3 { get; }
    public string EmailAddress4 { get; }
    public string EmailAddress5 { get; }
    public bool GeoFenceAlarm { get; }
    public string GeoFenceUUID { get; }
    public int MulticastMode { get; }
    public bool KeepWiFiAlways { get; }
    public int ScreenBrightness { get; }
}

public class DisplayDSData
{
    public string ScreenOrientation { get; set; }
    public string Pin { get; set; }
}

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

public class Position
{
    public ConfigPosManager Manager { get; set; }
    public ConfigPosManager NoManager { get; set; }
    public DisplayDs DisplayDSData { get; set; }
    public string SCID { get; set; }
}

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

public class Campaign
{
    public int Id { get; set; }
    public bool Downloaded { get; set; }
    public bool Failed { get; set; }
    public bool Validated { get; set; }
}
