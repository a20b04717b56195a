namespace DORREZO
{
	public partial class UPM100_Wifi
	{
		// Opens both meter sockets through ConnectSockets, waiting at most 3 s.
		object ConnecttoUPM(string arg){
			return Helpers.RunWithTimeout (new Worker (ConnectSockets).Invoke, arg, 3000);
		}
	}
}
