/*
 * Holds the address and port strings that BeldeVo.InitPayEnable assigns before showing settings.
 */
using DYH.Data.Source;
using DYH.Data.Settings.PayConfig;
using IKsPayBasic;
using Newtonsoft.Json;

namespace PriteLor
{
    class Configure
    {
        public static string ServerIp;
        public static string ServerPort;
    }
}
