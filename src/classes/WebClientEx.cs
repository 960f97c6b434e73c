/*
 * WebClient whose requests each use a Timeout of 10000 milliseconds, that is, ten seconds.
 */
using System;
using System.Net;



namespace TB_Client.classes
{

public class WebClientEx : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            request.Timeout = 10000;
            return request;
        }
    }
}
