using System;
using Newtonsoft.Json.Linq;
using Gartetix.GartetixX.Log;

namespace Gartetix.GartetixX.Data
{
    /// <summary>
    /// What the host knows of the current user and installation; the host sets it at start.
    /// </summary>
    public static class RightsManager
    {
        public static CurrentUserEnvironment UserEnvironment { get; set; }
        public static bool OutlookEnabledByHosting { get; set; }
        public static GartetixApplicationFamily CurrentApplicationFamily { get; set; }
        public static bool IsWebRemoteUser { get; set; }
        public static string WebRemoteDownloadPath { get; set; }

        /// <summary>
        /// The current user's settings as JSON text.
        /// </summary>
        public static string CurrentUserSettings { get; set; }
    }

    public static class SettingsManager
    {
        /// <summary>
        /// The mail client of the user's setting "EmailClient" (a name or a number), None when unset.
        /// </summary>
        public static EmailClients GetEmailClientByCurrentUserSetting()
        {
            return GetPropertyFromJsonText<EmailClients>(RightsManager.CurrentUserSettings, "EmailClient");
        }

        /// <summary>
        /// The named property of a JSON object, or the type's default when the text or the property is missing.
        /// </summary>
        public static T GetPropertyFromJsonText<T>(string aJsonText, string aPropertyName)
        {
            if (string.IsNullOrWhiteSpace(aJsonText))
                return default(T);
            JToken lValue = JObject.Parse(aJsonText)[aPropertyName];
            return lValue == null || lValue.Type == JTokenType.Null ? default(T) : lValue.ToObject<T>();
        }
    }

    /// <summary>
    /// The signed-in user's environment, as the host hands it to the module.
    /// </summary>
    public class CurrentUserEnvironment
    {
        public void Log(ErrorLogLevel aLevel, object aSource, object aMessage, Exception aException)
        {
            ErrorLogger.StaticLogger.Log(aLevel, aSource as string ?? aSource?.GetType().FullName, aMessage, aException);
        }
    }

    /// <summary>
    /// The licence data that the host hands through to the print engine; nothing here reads it.
    /// </summary>
    public class LicenceCoreData
    {
    }
}
