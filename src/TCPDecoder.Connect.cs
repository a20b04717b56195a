namespace DORREZO
{
    public partial class TCPDecoder
    {
        // Connects the control socket through ASYNCconnect, waiting at most 3 s.
        object ConnectToCamera(string arg)
        {
            return Helpers.RunWithTimeout(new WorkDelegate(ASYNCconnect).Invoke, arg, 3000);
        }
    }
}
