using System;
using System.Threading.Tasks;

namespace DORREZO
{
    public partial class TCPDecoder
    {
        /// <summary>
        /// Connects the control socket through ASYNCconnect, waiting at most 3 s. A refused
        /// connection or a camera that does not answer in time throws to the caller.
        /// </summary>
        object ConnectToCamera(string arg)
        {
            WorkDelegate work = ASYNCconnect;
            Task<object> connect = Task.Run(() => work(arg));
            if (!((IAsyncResult)connect).AsyncWaitHandle.WaitOne(3000))
            {
                throw new TimeoutException("Camera did not answer within 3 s");
            }
            // Rethrows the connect's own exception rather than an AggregateException.
            return connect.GetAwaiter().GetResult();
        }
    }
}
