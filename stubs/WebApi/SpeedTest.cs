// Stand-in for the picture the app downloads to time the internet's speed (GET
// https://upload.wikimedia.org/wikipedia/commons/f/ff/Pizigani_1367_Chart_10MB.jpg): a body of the size its name
// says, 10 MB, made when the server starts.
using System;

namespace Dalvotra.WebApi
{
    public partial class WebApiServer
    {
        readonly byte[] chart = MakeChart();

        static byte[] MakeChart()
        {
            var bytes = new byte[10 * 1000 * 1000];
            new Random(1367).NextBytes(bytes);
            // A JPEG's start and end markers.
            bytes[0] = 0xFF; bytes[1] = 0xD8; bytes[2] = 0xFF;
            bytes[bytes.Length - 2] = 0xFF; bytes[bytes.Length - 1] = 0xD9;
            return bytes;
        }

        [Endpoint("GET", "/wikipedia/commons/f/ff/Pizigani_1367_Chart_10MB.jpg", Host = "upload.wikimedia.org")]
        Response SpeedTestChart(Request r) => new Response { Status = 200, File = chart, ContentType = "image/jpeg" };
    }
}
