using System.Net;

namespace Aras.Tools
{
	/// <summary>
	/// Several proxy requests sent as one: each is sent in order, and the first one's response is the
	/// answer (the later requests' responses are read and closed).
	/// </summary>
	internal class ProxyRequestContainer : ProxyHttpWebRequest
	{
		private readonly ProxyHttpWebRequest[] _requests;

		public ProxyRequestContainer(ProxyHttpWebRequest[] requests)
		{
			_requests = requests;
		}

		public override WebResponse GetResponse()
		{
			WebResponse answer = null;
			foreach (var request in _requests)
			{
				var response = request.GetResponse();
				if (answer == null)
				{
					answer = response;
				}
				else if (response != null)
				{
					response.Close();
				}
			}

			return answer;
		}
	}
}
