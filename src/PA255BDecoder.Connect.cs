namespace DORREZO
{
    public partial class PA255BDecoder
    {
        // Connects the control socket through ASYNCconnect, waiting at most 3 s.
        object ConnectToCamera(string arg)
        {
            return Helpers.RunWithTimeout(new WorkDelegate(ASYNCconnect).Invoke, arg, 3000);
        }
    }
}
