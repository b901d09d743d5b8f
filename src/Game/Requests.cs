/*
 * Declares the service requests that the login and startup code create: each is an interface over
 * IServiceRequest<T> paired with a class deriving from WebServicesRequest<T>, plus the plain JSON
 * shapes they answer with. A caller hands a request its callbacks through SetAnswer and then calls
 * Execute, which schedules a routine on the task runner. That routine asks GameServer for the
 * entry named after the request's interface, with an optional key. It then deserializes the body
 * into T for the success callback, or passes the error body on to the failure callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Svelto.ServiceLayer;
using Svelto.Tasks;
using UnityEngine;
using WebServices;

namespace WebServices
{
    // Answers a frame later, as a web request: the server's entry named after the request, or its error.
    public class WebServicesRequest<T> : IServiceRequest<T>
    {
        /// <summary>
        /// Must be set through SetAnswer before Execute; with none, the routine's first access
        /// throws NullReferenceException.
        /// </summary>
        private ServiceAnswer<T> _answer;

        /// <summary>
        /// Names the runtime type's non-generic interface, since IServiceRequest&lt;T&gt; is
        /// generic: ValidateUserRequestRRO asks for "ValidateUserRequest".
        /// </summary>
        private string request => Array.Find(GetType().GetInterfaces(), i => !i.IsGenericType).Name;
        /// <summary>
        /// Null unless a subclass overrides it, so most requests ask GameServer without a key.
        /// </summary>
        protected virtual string key => null;

        public void SetAnswer(ServiceAnswer<T> answer) => _answer = answer;

        public void Execute() => TaskRunner.Instance.Run(Answer());

        private IEnumerator Answer()
        {
            if (GameServer.Ask(request, key, out var body))
            {
                // succeed is called without a null check, while failed may be null.
                _answer.succeed(JsonUtility.FromJson<T>(body));
            }
            else if (_answer.failed != null)
            {
                _answer.failed(new ServiceBehaviour { errorBody = body });
            }
            else
            {
                // With no failure callback, the server's error body becomes the exception message.
                throw new Exception(body);
            }
            yield break;
        }
    }
}

public class MaintenanceModeCheckVO
{
    public bool inMaintainenceMode;
    public string maintenanceMode;
}

public class AnnouncementVO
{
}

public class QualityLevelDataVO
{
    public int[] PerformanceData;
    public Dictionary<string, int> OverrideTable;
}

public interface ConfigAssetMaintenanceModeRequest : IServiceRequest<ConfigAssetMaintenanceMode>
{
}

public interface LoadQualityLevelsDataRequest : IServiceRequest<QualityLevelDataVO>
{
}

public interface ValidateUserRequest : IServiceRequest<BaseUser>
{
}

public interface CheckSavegameVersionRequest : IServiceRequest<int>
{
}

public interface MultiProfileRequest : IServiceRequest<object>
{
}

public interface AnnouncementRequest : IServiceRequest<AnnouncementVO>
{
}

public interface MaintenanceModeCheckRequest : IServiceRequest<MaintenanceModeCheckVO>
{
}

public interface LoadAssetBundlesRequest : IServiceRequest<List<string>>
{
}

public interface ValidatePlayerLevelRequest : IServiceRequest<object>
{
}

public interface AssetBundleHashRequest : IServiceRequest<Dictionary<string, string>>
{
}

public class ConfigAssetMaintenanceModeRequestRRO : WebServicesRequest<ConfigAssetMaintenanceMode>, ConfigAssetMaintenanceModeRequest
{
}

public class LoadQualityLevelsDataRequestRRO : WebServicesRequest<QualityLevelDataVO>, LoadQualityLevelsDataRequest
{
}

public class ValidateUserRequestRRO : WebServicesRequest<BaseUser>, ValidateUserRequest
{
    /// <summary>
    /// Read when the answer routine runs, so it is the user's id at that moment, not at creation.
    /// </summary>
    protected override string key => Authentication.User.PublicId;
}

public class CheckSavegameVersionRequestRRO : WebServicesRequest<int>, CheckSavegameVersionRequest
{
}

/// <summary>
/// Follows the same pattern under another class name; its request name is "MultiProfileRequest".
/// </summary>
public class MultiProfileReqestHandler : WebServicesRequest<object>, MultiProfileRequest
{
}

public class AnnouncementRequestRRO : WebServicesRequest<AnnouncementVO>, AnnouncementRequest
{
}

public class MaintenanceModeCheckRequestRRO : WebServicesRequest<MaintenanceModeCheckVO>, MaintenanceModeCheckRequest
{
}

public class XmlLoadAssetBundleRequestResponseObject : WebServicesRequest<List<string>>, LoadAssetBundlesRequest
{
}

public class ValidatePlayerLevelRequestRRO : WebServicesRequest<object>, ValidatePlayerLevelRequest
{
}

public class AssetBundleHashRequestResponseObject : WebServicesRequest<Dictionary<string, string>>, AssetBundleHashRequest
{
}
