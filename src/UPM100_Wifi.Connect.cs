using System;
using System.Threading.Tasks;

namespace DORREZO
{
	public partial class UPM100_Wifi
	{
		/// <summary>
		/// Opens both meter sockets through ConnectSockets, waiting at most 3 s. A refused
		/// connection or a meter that does not answer in time throws to the caller.
		/// </summary>
		object ConnecttoUPM(string arg){
			Worker work = ConnectSockets;
			Task<object> connect = Task.Run (() => work (arg));
			if (!((IAsyncResult)connect).AsyncWaitHandle.WaitOne (3000)) {
				throw new TimeoutException ("UPM did not answer within 3 s");
			}
			// Rethrows the connect's own exception rather than an AggregateException.
			return connect.GetAwaiter ().GetResult ();
		}
	}
}
