/*
 * Groups nine string fields in one value type; all are null until assigned.
 */
namespace TPI.Web.UI.WebControls.DownLoad
{
	public struct ServerInfo
	{
		public string Authority;

		public string RemoteIP;

		public string LocalIP;

		public string SERVER_NAME;

		public string SERVER_PORT;

		public string SCRIPT_NAME;

		public string NetType;

		public string DocDownAppIP;

		public string RefDownAPPIP;
	}
}
