namespace Bmark.PluginSDK.Batch
{
    // One line of a batch file: the ID of the command to run, and its place in the run order.
    public class Call
    {
        public string Command { get; set; }

        public int Delta { get; set; }
    }

    public delegate void BatchCallEventHandler(Call pCall);
}
