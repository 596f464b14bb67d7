/// <summary>
/// DisplayDs holds four string settings parsed from position info, and Log.Info forwards messages
/// to Serilog's static logger at Information level.
/// </summary>
public class DisplayDs
{
    public string Ssiddns1 { get; set; }
    public string Ssiddns2 { get; set; }
    public string Ssiddns3 { get; set; }
    public string Ssiddns4 { get; set; }
}

public class Log
{
    public static void Info(string msg)
    {
        Serilog.Log.Information(msg);
    }
}
