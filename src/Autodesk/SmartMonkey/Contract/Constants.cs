/*
 * Holds string constants shared across the contract: the contract namespace, user-facing error
 * texts, fixed contact category and activity filter names with their ids, setting key names, log
 * field keys and relative service paths. Every value is a compile-time const, so it is copied into
 * each assembly that references it, and changing one means rebuilding those callers.
 */
namespace Autodesk.SmartMonkey.Contract
{
    public class Constants
    {
        #region namespace
        /// <summary>
        /// Verbatim XML namespace string for the service contract; changing it alters the wire
        /// namespace that clients and services must agree on.
        /// </summary>
        public const string ContractNamespace = @"http://www.autodesk.example/acrd2.0/smartmonkey/";
        #endregion

        #region message constants
        /// <summary>
        /// Text returned when a caller fails authentication or its access has timed out.
        /// </summary>
        public const string _ERROR_MESSAGE_FOR_INVALID_OR_TIMEOUT_AUTHENTICATION_ACCESS
            = "Unauthorized - caller is not an authorized User.";
        #endregion  

        #region category
        /// <summary>
        /// Names of the three built-in contact categories; each pairs with the id constant of the
        /// same prefix below.
        /// </summary>
        public const string frequentContactsCategoryName = "Frequent Contacts";
        public const string uncategorizedContactsCategoryName = "Uncategorized Contacts";
        public const string othersContactsCategoryName = "Others";

        /// <summary>
        /// Fixed ids for the three built-in categories in GUID text form, so the categories can be
        /// matched by id rather than by display name.
        /// </summary>
        public const string frequentContactsCategoryId = "E8BCC83E-7415-4115-92C6-A7C56760DD76";
        public const string uncategorizedContactsCategoryId = "CF622917-CA58-4F4B-80E0-2D52A9276E8F";
        public const string othersContactsCategoryId = "8DD1563B-87F5-4C94-8D77-BA66E8CBB17A";

        /// <summary>
        /// Display names for role-based contact categories; no ids are defined for these here.
        /// </summary>
        public const string architectureEngineerCategoryName = "Architecture Engineer";
        public const string structureEngineerCategoryName = "Structure Engineer";
        public const string mEPEngineerCategoryName = "MEP Engineer";
        public const string processingEngineerCategoryName = "Processing Engineer";
        public const string urbanPlaningEngineerCategoryName = "Urban Planing Engineer";
        public const string bIMOrCADManagerCategoryName = "BIM/CAD Manager";
        public const string clientCategoryName = "Client";
        public const string ePCMCategoryName = "EPCM";
        public const string governmentCategoryName = "Government";
        public const string vendorCategoryName = "Vendor";
        #endregion

        #region server version info
        /// <summary>
        /// These are key names, not version values; the versions themselves are looked up under
        /// these keys.
        /// </summary>
        public const string strNewestClientVersion = "NewestClientVersion";
        public const string strLowestClientVersion = "LowestClientVersion";
        public const string strClientVersionDescription = "ClientVersionDescription";
        #endregion

        #region auto updateuser signature
        public const string update_user_api_signature_key = "YOUR_UPDATE_USER_API_SIGNATURE_KEY";
        #endregion

        #region activity filter constants

        public const string activeModelFilterName = "Active Model";
        public const string projectActivityFilterName = "Active Project";
        public const string myActivityFilterName = "My Activity";
        public const string chatHistoryFilterName = "Chat History";

        /// <summary>
        /// Id of the active model filter, in GUID form, unlike the 24-character hexadecimal tag ids
        /// that follow.
        /// </summary>
        public const string activeModelFilterId = "A69A0E97-C2D8-4633-9B3C-F736428E9E77";
        public const string projectActivityTagId = "52312a385d9c4e28ccf60d61";
        public const string socialNetworkActivityTagId = "52312a385d9c4e28ccf60d63";
        public const string personalInformationUpdateTagId = "52312a395d9c4e28ccf60d64";
        public const string chatTagId = "52312a395d9c4e28ccf60d65";
        public const string transferedFileTagId = "52312a395d9c4e28ccf60d66";
        #endregion

        #region user
        /// <summary>
        /// Error text for a failed user lookup by id, returned exactly as written.
        /// </summary>
        public const string userNotFound = "Use can't be found by id";
        #endregion

        #region tag
        public const string tagNotExist = "Tag doesn't exist";
        #endregion

        #region health check
        /// <summary>
        /// Field keys for structured log and health-check records, all in lower snake_case so
        /// records stay consistent between writers.
        /// </summary>
        public const string Level = "level";
        public const string Logger = "logger";
        public const string Duration = "duration";
        public const string InstanceId = "instance_id";
        public const string Message = "message";
        public const string Timestamp = "timestamp";
        public const string Exception = "exception";
        public const string StackTrace = "stack_trace";
        public const string Activity = "activity";
        public const string ChatType = "chat_type";
        public const string HealthCheck = "health_check";
        public const string BlockedRequest = "blocked_request";
        public const string API = "api";
        public const string User_Id = "user_id";
        public const string File_Size = "file_size";
        public const string Online_User_Count = "online_user_count";
        public const string Long_Running_Request = "long_running_request";
        #endregion

        #region  external service
        /// <summary>
        /// Each path begins with a slash so it can be appended to a service base address, and each
        /// targets a JSON endpoint of a .svc service.
        /// </summary>
        public const string ServiceUpdateSmartMonkeyUser = @"/Services/UserService.svc/json/updateSmartMonkeyUser";
        public const string ServiceSendInviteMail = @"/Services/MailService.svc/json/sendInviteMail";
        public const string ServiceSendMessage = @"/Services/InstantMessageService.svc/json/sendmessage";
        #endregion
    }
}
