/*
 * Pairs each login-stage service request type with the type that answers it, so the login flow can
 * create requests from this factory by type alone.
 */
using Svelto.ServiceLayer;

namespace Login
{
    public class LoginWebservicesRequestFactory : ServiceRequestFactory
    {
        public LoginWebservicesRequestFactory ()
        {
            AddRelation<ConfigAssetMaintenanceModeRequest, ConfigAssetMaintenanceModeRequestRRO>();
            AddRelation<LoadQualityLevelsDataRequest, LoadQualityLevelsDataRequestRRO>();
            AddRelation<ValidateUserRequest, ValidateUserRequestRRO>();
            AddRelation<CheckSavegameVersionRequest, CheckSavegameVersionRequestRRO>();
            // Unlike the other pairings, the multi-profile request is answered by a handler type
            // rather than an RRO or response-object type.
            AddRelation<MultiProfileRequest, MultiProfileReqestHandler>();
            AddRelation<AnnouncementRequest, AnnouncementRequestRRO>();
            AddRelation<MaintenanceModeCheckRequest, MaintenanceModeCheckRequestRRO>();
            AddRelation<LoadAssetBundlesRequest, XmlLoadAssetBundleRequestResponseObject>();
            AddRelation<ValidatePlayerLevelRequest, ValidatePlayerLevelRequestRRO>();
            AddRelation<AssetBundleHashRequest, AssetBundleHashRequestResponseObject>();
        }
    }
}
