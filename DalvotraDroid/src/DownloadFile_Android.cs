/*
 * Measures network reachability and download speed over HTTP. CheckForInternet requests a public
 * web page with a timeout chosen by the caller and reports "success" only on a 200 response.
 * DownloadFile times the fetch of a large public image, turns its size and duration into a speed
 * string, and returns "error" if anything throws.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using Dalvotra;
using Dalvotra.Droid;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Dalvotra.Droid.DownloadFile_Android))]
namespace Dalvotra.Droid
{
    class DownloadFile_Android : IDownloadFile
    {
        public string CheckForInternet(double timeout)
        {
            var url = @"https://www.google.com";
            var client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(timeout);
            // The request starts outside the try, but its failure only surfaces when Result is
            // read inside it, so timeouts and network errors become "error".
            var response = client.GetAsync(url);
            
            try
            {
                if (response.Result.StatusCode == HttpStatusCode.OK)
                {
                    return "success";
                }
                return "error";
            }
            catch
            {
                return "error";
            }
        }
        

        public string DownloadFile()
        {
            try
            {
                var client = new HttpClient();
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                var stopwatchResult = new TimeSpan();
                var task = client.GetByteArrayAsync("https://upload.wikimedia.org/wikipedia/commons/f/ff/Pizigani_1367_Chart_10MB.jpg");

                bool stopwatchTask = false;
                // Spins until the download task completes and then stops the stopwatch, so the
                // elapsed time covers the whole transfer.
                while (stopwatchTask == false)
                {
                    var status = task.IsCompleted;
                    if (status == true)
                    {
                        stopwatchTask = true;
                        stopwatch.Stop();
                        stopwatchResult = stopwatch.Elapsed;
                    }   
                }

                var convertLength = task.Result.Length;

                var convertMBfloat = (float)convertLength;
                // Uses decimal megabytes, then multiplies by 8 for megabits per second: 10,000,000
                // bytes in 4 s gives 10 / 4 = 2.5 MB/s, and 2.5 × 8 = 20.
                var megabytes = convertMBfloat / 1000000;

                var elapsedTimeSec = stopwatchResult.TotalSeconds;

                var megaBytesPerSec = megabytes / elapsedTimeSec;

                var bitsPerSec = megaBytesPerSec * 8;


                // The returned text is megabits per second with two decimals, so the example above
                // returns "20.00".
                string numberWithDecimal = bitsPerSec.ToString("F2");

                return numberWithDecimal;
            }
            catch
            {
                return "error";
            }
        }
    }
}
