/*
 * Plain value structs that carry Traveler device data: Wi-Fi scan entries, network state with its
 * SSID, display status text, current angles, unit information and a satellite selection. They are
 * structs, so assigning or returning one copies it, and changing a property on a copy leaves the
 * original as it was.
 */
using System;
namespace Dalvotra.Models.Dalvotra.Device.Traveler
{
    /// <summary>
    /// security is an int here, while WiFiView holds it as a string, so turning a scan record into
    /// a view needs an explicit conversion.
    /// </summary>
    public struct WiFiScanRecord
    {
        public int signal { get; set; }
        public int security { get; set; }
        public String ssid { get; set; }
    }

    public struct WiFiView
    {
        public int signal { get; set; }
        public string security { get; set; }
        public String ssid { get; set; }
    }

    public struct NetworkStatusInformation
    {
        public Traveler.NetworkState state { get; set; }
        public String SSID { get; set; }
    }

    public struct DisplayStatus
    {
        public String ODUStatus { get; set; }
        public String StateStatus { get; set; }
        public String ErrorStatus { get; set; }
        
    }

    public struct CurrentAngles
    {
        /// <summary>
        /// Angles are kept as strings, not numbers, so any arithmetic needs parsing first.
        /// </summary>
        public String EL { get; set; }
        public String AZ { get; set; }
        public String SK { get; set; }
       
    }

    public struct IDUInformation
    {
        public String serialNumber { get; set; }
        public String bootloaderVersion { get; set; }
        public String applicationVersion { get; set; }
        public String macAddress { get; set; }
        public String btMacAddress { get; set; }
        public String boardTestDate { get; set; }
        public String boardID { get; set; }
        public String boardConfigID { get; set; }
        public String displayBoardConfigID { get; set; }
    }

    public struct SatelliteConfig
    {
        public int Primary { get; set; }
        public int AltOne { get; set; }
        public int AltTwo { get; set; }
    }
}
