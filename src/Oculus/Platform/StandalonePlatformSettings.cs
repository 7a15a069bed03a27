/*
 * Exposes a static access-token property whose getter returns string.Empty on every call and whose
 * setter keeps nothing.
 */
using UnityEngine;

namespace Oculus.Platform
{
    public sealed class StandalonePlatformSettings : ScriptableObject
    {
        private const string OculusPlatformAccessTokenKey = "OculusPlatformAccessToken";

        public static string OculusPlatformAccessToken
        {
            get
            {        
				string token = string.Empty;            
				return token;
            }
            set
            {
				
            }
        }
    }
}
