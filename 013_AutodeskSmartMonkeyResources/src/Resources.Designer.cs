namespace Autodesk.SmartMonkey.Resources {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Autodesk.SmartMonkey.Resources.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string A360EntitlementGuidance {
            get {
                return ResourceManager.GetString("A360EntitlementGuidance", resourceCulture);
            }
        }
        
        public static string A360ProjectSettingsToolTip {
            get {
                return ResourceManager.GetString("A360ProjectSettingsToolTip", resourceCulture);
            }
        }
        
        public static string ActiveModelGroupCaption {
            get {
                return ResourceManager.GetString("ActiveModelGroupCaption", resourceCulture);
            }
        }
        
        public static string ActiveModelTabCaption {
            get {
                return ResourceManager.GetString("ActiveModelTabCaption", resourceCulture);
            }
        }
        
        public static string ActiveProjectTabCaption {
            get {
                return ResourceManager.GetString("ActiveProjectTabCaption", resourceCulture);
            }
        }
        
        public static string ActiveProjectTooltip {
            get {
                return ResourceManager.GetString("ActiveProjectTooltip", resourceCulture);
            }
        }
        
        public static string ActiveProjectZeroStateMessage {
            get {
                return ResourceManager.GetString("ActiveProjectZeroStateMessage", resourceCulture);
            }
        }
        
        public static string AddContactFailedMessage {
            get {
                return ResourceManager.GetString("AddContactFailedMessage", resourceCulture);
            }
        }
        
        public static string AddContactMenu {
            get {
                return ResourceManager.GetString("AddContactMenu", resourceCulture);
            }
        }
        
        public static string AddContactToCategoryCaption {
            get {
                return ResourceManager.GetString("AddContactToCategoryCaption", resourceCulture);
            }
        }
        
        public static string Added {
            get {
                return ResourceManager.GetString("Added", resourceCulture);
            }
        }
        
        public static string AddUserToProjectFailure {
            get {
                return ResourceManager.GetString("AddUserToProjectFailure", resourceCulture);
            }
        }
        
        public static string AllProjectsZeroStateMessage {
            get {
                return ResourceManager.GetString("AllProjectsZeroStateMessage", resourceCulture);
            }
        }
        
        public static string AllProjectTabCaption {
            get {
                return ResourceManager.GetString("AllProjectTabCaption", resourceCulture);
            }
        }
        
        public static string AllProjectTooltip {
            get {
                return ResourceManager.GetString("AllProjectTooltip", resourceCulture);
            }
        }
        
        public static string AllTimeRatioContent {
            get {
                return ResourceManager.GetString("AllTimeRatioContent", resourceCulture);
            }
        }
        
        public static string AppDescription {
            get {
                return ResourceManager.GetString("AppDescription", resourceCulture);
            }
        }
        
        public static string ApplicationTitle {
            get {
                return ResourceManager.GetString("ApplicationTitle", resourceCulture);
            }
        }
        
        public static string AutoLoadingSetting {
            get {
                return ResourceManager.GetString("AutoLoadingSetting", resourceCulture);
            }
        }
        
        public static string AvailableStatusText {
            get {
                return ResourceManager.GetString("AvailableStatusText", resourceCulture);
            }
        }
        
        public static string BellIconTooltip {
            get {
                return ResourceManager.GetString("BellIconTooltip", resourceCulture);
            }
        }
        
        public static string BusyStatusText {
            get {
                return ResourceManager.GetString("BusyStatusText", resourceCulture);
            }
        }
        
        public static string CancelCaption {
            get {
                return ResourceManager.GetString("CancelCaption", resourceCulture);
            }
        }
        
        public static string CannotChatInProjectCaption {
            get {
                return ResourceManager.GetString("CannotChatInProjectCaption", resourceCulture);
            }
        }
        
        public static string CannotOpenFileDueToDownloadFailure {
            get {
                return ResourceManager.GetString("CannotOpenFileDueToDownloadFailure", resourceCulture);
            }
        }
        
        public static string CannotSeeTimelineCaption {
            get {
                return ResourceManager.GetString("CannotSeeTimelineCaption", resourceCulture);
            }
        }
        
        public static string CannotSignInSmartMonkeyError {
            get {
                return ResourceManager.GetString("CannotSignInSmartMonkeyError", resourceCulture);
            }
        }
        
        public static string CaptureCaption {
            get {
                return ResourceManager.GetString("CaptureCaption", resourceCulture);
            }
        }
        
        public static string CaptureScreenTooltip {
            get {
                return ResourceManager.GetString("CaptureScreenTooltip", resourceCulture);
            }
        }
        
        public static string CategoriesTabHeader {
            get {
                return ResourceManager.GetString("CategoriesTabHeader", resourceCulture);
            }
        }
        
        public static string CategoryContainsInvalidCharacters {
            get {
                return ResourceManager.GetString("CategoryContainsInvalidCharacters", resourceCulture);
            }
        }
        
        public static string CategoryErrorWindowMessage {
            get {
                return ResourceManager.GetString("CategoryErrorWindowMessage", resourceCulture);
            }
        }
        
        public static string CategoryMenuTopHeader {
            get {
                return ResourceManager.GetString("CategoryMenuTopHeader", resourceCulture);
            }
        }
        
        public static string CategoryNameEmptyMessage {
            get {
                return ResourceManager.GetString("CategoryNameEmptyMessage", resourceCulture);
            }
        }
        
        public static string CategoryNameExistedMessage {
            get {
                return ResourceManager.GetString("CategoryNameExistedMessage", resourceCulture);
            }
        }
        
        public static string CategoryToolTip {
            get {
                return ResourceManager.GetString("CategoryToolTip", resourceCulture);
            }
        }
        
        public static string ChangeStatusTooltip {
            get {
                return ResourceManager.GetString("ChangeStatusTooltip", resourceCulture);
            }
        }
        
        public static string ChatHistoryTooltip {
            get {
                return ResourceManager.GetString("ChatHistoryTooltip", resourceCulture);
            }
        }
        
        public static string ChatIconTooltip {
            get {
                return ResourceManager.GetString("ChatIconTooltip", resourceCulture);
            }
        }
        
        public static string ChatPageHelp {
            get {
                return ResourceManager.GetString("ChatPageHelp", resourceCulture);
            }
        }
        
        public static string ChatPanelToolTip {
            get {
                return ResourceManager.GetString("ChatPanelToolTip", resourceCulture);
            }
        }
        
        public static string ChatToolTip {
            get {
                return ResourceManager.GetString("ChatToolTip", resourceCulture);
            }
        }
        
        public static string ChatZeroStateMessage {
            get {
                return ResourceManager.GetString("ChatZeroStateMessage", resourceCulture);
            }
        }
        
        public static string CollaborateIconTooltip {
            get {
                return ResourceManager.GetString("CollaborateIconTooltip", resourceCulture);
            }
        }
        
        public static string Collaboration_Overview {
            get {
                return ResourceManager.GetString("Collaboration_Overview", resourceCulture);
            }
        }
        
        public static string Communicator_Tour {
            get {
                return ResourceManager.GetString("Communicator_Tour", resourceCulture);
            }
        }
        
        public static string ConfirmMessageBoxTitle {
            get {
                return ResourceManager.GetString("ConfirmMessageBoxTitle", resourceCulture);
            }
        }
        
        public static string ContactAddingCaption {
            get {
                return ResourceManager.GetString("ContactAddingCaption", resourceCulture);
            }
        }
        
        public static string ContactPanelToolTip {
            get {
                return ResourceManager.GetString("ContactPanelToolTip", resourceCulture);
            }
        }
        
        public static string ContactSearchZeroStateMessage {
            get {
                return ResourceManager.GetString("ContactSearchZeroStateMessage", resourceCulture);
            }
        }
        
        public static string CopyContactMenu {
            get {
                return ResourceManager.GetString("CopyContactMenu", resourceCulture);
            }
        }
        
        public static string CopyMenu {
            get {
                return ResourceManager.GetString("CopyMenu", resourceCulture);
            }
        }
        
        public static string CopyToRevitMenu {
            get {
                return ResourceManager.GetString("CopyToRevitMenu", resourceCulture);
            }
        }
        
        public static string CreateCategoryMenu {
            get {
                return ResourceManager.GetString("CreateCategoryMenu", resourceCulture);
            }
        }
        
        public static string CutMenu {
            get {
                return ResourceManager.GetString("CutMenu", resourceCulture);
            }
        }
        
        public static string DeleteCategoryMenu {
            get {
                return ResourceManager.GetString("DeleteCategoryMenu", resourceCulture);
            }
        }
        
        public static string DeleteFriendTag {
            get {
                return ResourceManager.GetString("DeleteFriendTag", resourceCulture);
            }
        }
        
        public static string DismissAllNotification {
            get {
                return ResourceManager.GetString("DismissAllNotification", resourceCulture);
            }
        }
        
        public static string DismissNotificationCaption {
            get {
                return ResourceManager.GetString("DismissNotificationCaption", resourceCulture);
            }
        }
        
        public static string DismissThisKindNotification {
            get {
                return ResourceManager.GetString("DismissThisKindNotification", resourceCulture);
            }
        }
        
        public static string DismissThisNotification {
            get {
                return ResourceManager.GetString("DismissThisNotification", resourceCulture);
            }
        }
        
        public static string DownloadImageFailed {
            get {
                return ResourceManager.GetString("DownloadImageFailed", resourceCulture);
            }
        }
        
        public static string EamilAddressInvalidPrompt {
            get {
                return ResourceManager.GetString("EamilAddressInvalidPrompt", resourceCulture);
            }
        }
        
        public static string EamilAddressInvalidSendToSelf {
            get {
                return ResourceManager.GetString("EamilAddressInvalidSendToSelf", resourceCulture);
            }
        }
        
        public static string ElementIdCaption {
            get {
                return ResourceManager.GetString("ElementIdCaption", resourceCulture);
            }
        }
        
        public static string ElementTypeCaption {
            get {
                return ResourceManager.GetString("ElementTypeCaption", resourceCulture);
            }
        }
        
        public static string EmailSendFailed {
            get {
                return ResourceManager.GetString("EmailSendFailed", resourceCulture);
            }
        }
        
        public static string EmailSendSucceed {
            get {
                return ResourceManager.GetString("EmailSendSucceed", resourceCulture);
            }
        }
        
        public static string EmailToolTip {
            get {
                return ResourceManager.GetString("EmailToolTip", resourceCulture);
            }
        }
        
        public static string EnlargeTooltip {
            get {
                return ResourceManager.GetString("EnlargeTooltip", resourceCulture);
            }
        }
        
        public static string ErrorMessageBoxTitle {
            get {
                return ResourceManager.GetString("ErrorMessageBoxTitle", resourceCulture);
            }
        }
        
        public static string ExportChatHistoryTooltip {
            get {
                return ResourceManager.GetString("ExportChatHistoryTooltip", resourceCulture);
            }
        }
        
        public static string FailedToSendLargeFile {
            get {
                return ResourceManager.GetString("FailedToSendLargeFile", resourceCulture);
            }
        }
        
        public static string FailedToSendZeroFile {
            get {
                return ResourceManager.GetString("FailedToSendZeroFile", resourceCulture);
            }
        }
        
        public static string FileNotExsitMessageFormat {
            get {
                return ResourceManager.GetString("FileNotExsitMessageFormat", resourceCulture);
            }
        }
        
        public static string FloatNotificationTooltip {
            get {
                return ResourceManager.GetString("FloatNotificationTooltip", resourceCulture);
            }
        }
        
        public static string FrequentContactsCategoryCaption {
            get {
                return ResourceManager.GetString("FrequentContactsCategoryCaption", resourceCulture);
            }
        }
        
        public static string InputTooltip {
            get {
                return ResourceManager.GetString("InputTooltip", resourceCulture);
            }
        }
        
        public static string InvalidFileExtensionForSending {
            get {
                return ResourceManager.GetString("InvalidFileExtensionForSending", resourceCulture);
            }
        }
        
        public static string InvalidUserName {
            get {
                return ResourceManager.GetString("InvalidUserName", resourceCulture);
            }
        }
        
        public static string InviteSelectedContacts {
            get {
                return ResourceManager.GetString("InviteSelectedContacts", resourceCulture);
            }
        }
        
        public static string IsNotAvailable {
            get {
                return ResourceManager.GetString("IsNotAvailable", resourceCulture);
            }
        }
        
        public static string LatestSyncStartedAt {
            get {
                return ResourceManager.GetString("LatestSyncStartedAt", resourceCulture);
            }
        }
        
        public static string LaunchSettingGroup {
            get {
                return ResourceManager.GetString("LaunchSettingGroup", resourceCulture);
            }
        }
        
        public static string LessThanOneHourRatioContent {
            get {
                return ResourceManager.GetString("LessThanOneHourRatioContent", resourceCulture);
            }
        }
        
        public static string LoadingGifPath {
            get {
                return ResourceManager.GetString("LoadingGifPath", resourceCulture);
            }
        }
        
        public static string MenuHeaderAddtoContacts {
            get {
                return ResourceManager.GetString("MenuHeaderAddtoContacts", resourceCulture);
            }
        }
        
        public static string MenuHeaderGoToTalk {
            get {
                return ResourceManager.GetString("MenuHeaderGoToTalk", resourceCulture);
            }
        }
        
        public static string MenuHeaderOpenFile {
            get {
                return ResourceManager.GetString("MenuHeaderOpenFile", resourceCulture);
            }
        }
        
        public static string MenuHeaderRedownloadFile {
            get {
                return ResourceManager.GetString("MenuHeaderRedownloadFile", resourceCulture);
            }
        }
        
        public static string MenuHeaderResendFile {
            get {
                return ResourceManager.GetString("MenuHeaderResendFile", resourceCulture);
            }
        }
        
        public static string MenuHeaderSaveAsFile {
            get {
                return ResourceManager.GetString("MenuHeaderSaveAsFile", resourceCulture);
            }
        }
        
        public static string MenuHeaderSaveFile {
            get {
                return ResourceManager.GetString("MenuHeaderSaveFile", resourceCulture);
            }
        }
        
        public static string MessageBoxContainOnePictureInOneReply {
            get {
                return ResourceManager.GetString("MessageBoxContainOnePictureInOneReply", resourceCulture);
            }
        }
        
        public static string MessageBoxFileNotExist {
            get {
                return ResourceManager.GetString("MessageBoxFileNotExist", resourceCulture);
            }
        }
        
        public static string MessageBoxLogonBeforeSendMessage {
            get {
                return ResourceManager.GetString("MessageBoxLogonBeforeSendMessage", resourceCulture);
            }
        }
        
        public static string MessageBoxNotPictureFile {
            get {
                return ResourceManager.GetString("MessageBoxNotPictureFile", resourceCulture);
            }
        }
        
        public static string MessageBoxYesLabel {
            get {
                return ResourceManager.GetString("MessageBoxYesLabel", resourceCulture);
            }
        }
        
        public static string MessageNotificationText {
            get {
                return ResourceManager.GetString("MessageNotificationText", resourceCulture);
            }
        }
        
        public static string MessageTooLong {
            get {
                return ResourceManager.GetString("MessageTooLong", resourceCulture);
            }
        }
        
        public static string MessageTypeGroup {
            get {
                return ResourceManager.GetString("MessageTypeGroup", resourceCulture);
            }
        }
        
        public static string MessageTypePrivate {
            get {
                return ResourceManager.GetString("MessageTypePrivate", resourceCulture);
            }
        }
        
        public static string MoveContactMenu {
            get {
                return ResourceManager.GetString("MoveContactMenu", resourceCulture);
            }
        }
        
        public static string MoveToUncategorized {
            get {
                return ResourceManager.GetString("MoveToUncategorized", resourceCulture);
            }
        }
        
        public static string MyActivityHelp {
            get {
                return ResourceManager.GetString("MyActivityHelp", resourceCulture);
            }
        }
        
        public static string NewCategory {
            get {
                return ResourceManager.GetString("NewCategory", resourceCulture);
            }
        }
        
        public static string NoActivityMessage {
            get {
                return ResourceManager.GetString("NoActivityMessage", resourceCulture);
            }
        }
        
        public static string NoEmailClient {
            get {
                return ResourceManager.GetString("NoEmailClient", resourceCulture);
            }
        }
        
        public static string NoJobPosition {
            get {
                return ResourceManager.GetString("NoJobPosition", resourceCulture);
            }
        }
        
        public static string NoNotificationLabel {
            get {
                return ResourceManager.GetString("NoNotificationLabel", resourceCulture);
            }
        }
        
        public static string NoOrganization {
            get {
                return ResourceManager.GetString("NoOrganization", resourceCulture);
            }
        }
        
        public static string NoSearchResult {
            get {
                return ResourceManager.GetString("NoSearchResult", resourceCulture);
            }
        }
        
        public static string NotificationAcceptCaption {
            get {
                return ResourceManager.GetString("NotificationAcceptCaption", resourceCulture);
            }
        }
        
        public static string NotificationDismissCaption {
            get {
                return ResourceManager.GetString("NotificationDismissCaption", resourceCulture);
            }
        }
        
        public static string NotificationHelp {
            get {
                return ResourceManager.GetString("NotificationHelp", resourceCulture);
            }
        }
        
        public static string NotificationIgnoreCaption {
            get {
                return ResourceManager.GetString("NotificationIgnoreCaption", resourceCulture);
            }
        }
        
        public static string NotificationTabToolTip {
            get {
                return ResourceManager.GetString("NotificationTabToolTip", resourceCulture);
            }
        }
        
        public static string OffLineExpanderHeader {
            get {
                return ResourceManager.GetString("OffLineExpanderHeader", resourceCulture);
            }
        }
        
        public static string OKCaption {
            get {
                return ResourceManager.GetString("OKCaption", resourceCulture);
            }
        }
        
        public static string OnLineExpanderHeader {
            get {
                return ResourceManager.GetString("OnLineExpanderHeader", resourceCulture);
            }
        }
        
        public static string OpenFileCannotFormat {
            get {
                return ResourceManager.GetString("OpenFileCannotFormat", resourceCulture);
            }
        }
        
        public static string OpenFileDialogTitle {
            get {
                return ResourceManager.GetString("OpenFileDialogTitle", resourceCulture);
            }
        }
        
        public static string OpenFileTooltip {
            get {
                return ResourceManager.GetString("OpenFileTooltip", resourceCulture);
            }
        }
        
        public static string OtherModelsCaption {
            get {
                return ResourceManager.GetString("OtherModelsCaption", resourceCulture);
            }
        }
        
        public static string PasteMenu {
            get {
                return ResourceManager.GetString("PasteMenu", resourceCulture);
            }
        }
        
        public static string Preference {
            get {
                return ResourceManager.GetString("Preference", resourceCulture);
            }
        }
        
        public static string Processing {
            get {
                return ResourceManager.GetString("Processing", resourceCulture);
            }
        }
        
        public static string ProfileToolTip {
            get {
                return ResourceManager.GetString("ProfileToolTip", resourceCulture);
            }
        }
        
        public static string ProfileTooltipInChtHistory {
            get {
                return ResourceManager.GetString("ProfileTooltipInChtHistory", resourceCulture);
            }
        }
        
        public static string ProfileTooltipInPrjChtHistory {
            get {
                return ResourceManager.GetString("ProfileTooltipInPrjChtHistory", resourceCulture);
            }
        }
        
        public static string ProjectActivityHelp {
            get {
                return ResourceManager.GetString("ProjectActivityHelp", resourceCulture);
            }
        }
        
        public static string ProjectChatToolTip {
            get {
                return ResourceManager.GetString("ProjectChatToolTip", resourceCulture);
            }
        }
        
        public static string ProjectEmailToolTip {
            get {
                return ResourceManager.GetString("ProjectEmailToolTip", resourceCulture);
            }
        }
        
        public static string ProjectPanelToolTip {
            get {
                return ResourceManager.GetString("ProjectPanelToolTip", resourceCulture);
            }
        }
        
        public static string ProjectTabHelp {
            get {
                return ResourceManager.GetString("ProjectTabHelp", resourceCulture);
            }
        }
        
        public static string PromptInvitePeople {
            get {
                return ResourceManager.GetString("PromptInvitePeople", resourceCulture);
            }
        }
        
        public static string PromptSearchPeople {
            get {
                return ResourceManager.GetString("PromptSearchPeople", resourceCulture);
            }
        }
        
        public static string Purchase_and_Subscription {
            get {
                return ResourceManager.GetString("Purchase_and_Subscription", resourceCulture);
            }
        }
        
        public static string ReconnectButtonCaption {
            get {
                return ResourceManager.GetString("ReconnectButtonCaption", resourceCulture);
            }
        }
        
        public static string ReconnectingCaption {
            get {
                return ResourceManager.GetString("ReconnectingCaption", resourceCulture);
            }
        }
        
        public static string ReconnectionGuidance {
            get {
                return ResourceManager.GetString("ReconnectionGuidance", resourceCulture);
            }
        }
        
        public static string RedownloadTooltip {
            get {
                return ResourceManager.GetString("RedownloadTooltip", resourceCulture);
            }
        }
        
        public static string RemoveContactFromCategoryErrorMessage {
            get {
                return ResourceManager.GetString("RemoveContactFromCategoryErrorMessage", resourceCulture);
            }
        }
        
        public static string RemoveFriendTag {
            get {
                return ResourceManager.GetString("RemoveFriendTag", resourceCulture);
            }
        }
        
        public static string RemoveFromCategoryMenu {
            get {
                return ResourceManager.GetString("RemoveFromCategoryMenu", resourceCulture);
            }
        }
        
        public static string RemoveFromContactMenu {
            get {
                return ResourceManager.GetString("RemoveFromContactMenu", resourceCulture);
            }
        }
        
        public static string RemoveMemberFromProjectFailure {
            get {
                return ResourceManager.GetString("RemoveMemberFromProjectFailure", resourceCulture);
            }
        }
        
        public static string RenameCategoryMenu {
            get {
                return ResourceManager.GetString("RenameCategoryMenu", resourceCulture);
            }
        }
        
        public static string RequestSent {
            get {
                return ResourceManager.GetString("RequestSent", resourceCulture);
            }
        }
        
        public static string Required {
            get {
                return ResourceManager.GetString("Required", resourceCulture);
            }
        }
        
        public static string ResendImageTooltip {
            get {
                return ResourceManager.GetString("ResendImageTooltip", resourceCulture);
            }
        }
        
        public static string SaveCanceled {
            get {
                return ResourceManager.GetString("SaveCanceled", resourceCulture);
            }
        }
        
        public static string SaveCompleted {
            get {
                return ResourceManager.GetString("SaveCompleted", resourceCulture);
            }
        }
        
        public static string SaveFailed {
            get {
                return ResourceManager.GetString("SaveFailed", resourceCulture);
            }
        }
        
        public static string SaveFailure {
            get {
                return ResourceManager.GetString("SaveFailure", resourceCulture);
            }
        }
        
        public static string SaveFileConfirmDialogTitle {
            get {
                return ResourceManager.GetString("SaveFileConfirmDialogTitle", resourceCulture);
            }
        }
        
        public static string SaveFileConfirmMessageFormat {
            get {
                return ResourceManager.GetString("SaveFileConfirmMessageFormat", resourceCulture);
            }
        }
        
        public static string SaveFileDialogTitle {
            get {
                return ResourceManager.GetString("SaveFileDialogTitle", resourceCulture);
            }
        }
        
        public static string SaveFilePath {
            get {
                return ResourceManager.GetString("SaveFilePath", resourceCulture);
            }
        }
        
        public static string SaveStatusSuccessFormat {
            get {
                return ResourceManager.GetString("SaveStatusSuccessFormat", resourceCulture);
            }
        }
        
        public static string SaveStatusWait {
            get {
                return ResourceManager.GetString("SaveStatusWait", resourceCulture);
            }
        }
        
        public static string SearchBackButtonCaption {
            get {
                return ResourceManager.GetString("SearchBackButtonCaption", resourceCulture);
            }
        }
        
        public static string SearchBackButtonTooltip {
            get {
                return ResourceManager.GetString("SearchBackButtonTooltip", resourceCulture);
            }
        }
        
        public static string SearchContactsPrompt {
            get {
                return ResourceManager.GetString("SearchContactsPrompt", resourceCulture);
            }
        }
        
        public static string SearchContactsToolTip {
            get {
                return ResourceManager.GetString("SearchContactsToolTip", resourceCulture);
            }
        }
        
        public static string SearchResultCaption {
            get {
                return ResourceManager.GetString("SearchResultCaption", resourceCulture);
            }
        }
        
        public static string SendEmailMenuHeader {
            get {
                return ResourceManager.GetString("SendEmailMenuHeader", resourceCulture);
            }
        }
        
        public static string SendFailure {
            get {
                return ResourceManager.GetString("SendFailure", resourceCulture);
            }
        }
        
        public static string SendFileTooltip {
            get {
                return ResourceManager.GetString("SendFileTooltip", resourceCulture);
            }
        }
        
        public static string SendImageFailed {
            get {
                return ResourceManager.GetString("SendImageFailed", resourceCulture);
            }
        }
        
        public static string SendImageTooltip {
            get {
                return ResourceManager.GetString("SendImageTooltip", resourceCulture);
            }
        }
        
        public static string SendModelMenu {
            get {
                return ResourceManager.GetString("SendModelMenu", resourceCulture);
            }
        }
        
        public static string SendStatusSuccessFormat {
            get {
                return ResourceManager.GetString("SendStatusSuccessFormat", resourceCulture);
            }
        }
        
        public static string SendStatusWait {
            get {
                return ResourceManager.GetString("SendStatusWait", resourceCulture);
            }
        }
        
        public static string SendTooManyImagesFailure {
            get {
                return ResourceManager.GetString("SendTooManyImagesFailure", resourceCulture);
            }
        }
        
        public static string SendViewMenu {
            get {
                return ResourceManager.GetString("SendViewMenu", resourceCulture);
            }
        }
        
        public static string SignInButtonCaption {
            get {
                return ResourceManager.GetString("SignInButtonCaption", resourceCulture);
            }
        }
        
        public static string SigningInCaption {
            get {
                return ResourceManager.GetString("SigningInCaption", resourceCulture);
            }
        }
        
        public static string SigningOutCaption {
            get {
                return ResourceManager.GetString("SigningOutCaption", resourceCulture);
            }
        }
        
        public static string SignInGuidance {
            get {
                return ResourceManager.GetString("SignInGuidance", resourceCulture);
            }
        }
        
        public static string SignOnProfileMessage {
            get {
                return ResourceManager.GetString("SignOnProfileMessage", resourceCulture);
            }
        }
        
        public static string SignOutStatusText {
            get {
                return ResourceManager.GetString("SignOutStatusText", resourceCulture);
            }
        }
        
        public static string SkyscraperProject {
            get {
                return ResourceManager.GetString("SkyscraperProject", resourceCulture);
            }
        }
        
        public static string SSOSignOnHelp {
            get {
                return ResourceManager.GetString("SSOSignOnHelp", resourceCulture);
            }
        }
        
        public static string StatusTabHeader {
            get {
                return ResourceManager.GetString("StatusTabHeader", resourceCulture);
            }
        }
        
        public static string StatusToolTip {
            get {
                return ResourceManager.GetString("StatusToolTip", resourceCulture);
            }
        }
        
        public static string String11 {
            get {
                return ResourceManager.GetString("String11", resourceCulture);
            }
        }
        
        public static string StringMe {
            get {
                return ResourceManager.GetString("StringMe", resourceCulture);
            }
        }
        
        public static string StringYou {
            get {
                return ResourceManager.GetString("StringYou", resourceCulture);
            }
        }
        
        public static string SuccessAddContactToCategory {
            get {
                return ResourceManager.GetString("SuccessAddContactToCategory", resourceCulture);
            }
        }
        
        public static string SuccessMessageTitle {
            get {
                return ResourceManager.GetString("SuccessMessageTitle", resourceCulture);
            }
        }
        
        public static string SyncingNow {
            get {
                return ResourceManager.GetString("SyncingNow", resourceCulture);
            }
        }
        
        public static string SyncProjectTimeFormat {
            get {
                return ResourceManager.GetString("SyncProjectTimeFormat", resourceCulture);
            }
        }
        
        public static string SyncTimeTooLong {
            get {
                return ResourceManager.GetString("SyncTimeTooLong", resourceCulture);
            }
        }
        
        public static string ThisMonthRatioContent {
            get {
                return ResourceManager.GetString("ThisMonthRatioContent", resourceCulture);
            }
        }
        
        public static string ThisWeekRatioContent {
            get {
                return ResourceManager.GetString("ThisWeekRatioContent", resourceCulture);
            }
        }
        
        public static string TimelineHelp {
            get {
                return ResourceManager.GetString("TimelineHelp", resourceCulture);
            }
        }
        
        public static string TimelineTabToolTip {
            get {
                return ResourceManager.GetString("TimelineTabToolTip", resourceCulture);
            }
        }
        
        public static string TimeSpanCaption {
            get {
                return ResourceManager.GetString("TimeSpanCaption", resourceCulture);
            }
        }
        
        public static string Today {
            get {
                return ResourceManager.GetString("Today", resourceCulture);
            }
        }
        
        public static string TodayRatioContent {
            get {
                return ResourceManager.GetString("TodayRatioContent", resourceCulture);
            }
        }
        
        public static string TooManySearchResults {
            get {
                return ResourceManager.GetString("TooManySearchResults", resourceCulture);
            }
        }
        
        public static string TopmostOption {
            get {
                return ResourceManager.GetString("TopmostOption", resourceCulture);
            }
        }
        
        public static string UncategorizedCategoryCaption {
            get {
                return ResourceManager.GetString("UncategorizedCategoryCaption", resourceCulture);
            }
        }
        
        public static string UpdateRequired {
            get {
                return ResourceManager.GetString("UpdateRequired", resourceCulture);
            }
        }
        
        public static string VersionOutOfDate {
            get {
                return ResourceManager.GetString("VersionOutOfDate", resourceCulture);
            }
        }
        
        public static string ViewConversationHistoryMenu {
            get {
                return ResourceManager.GetString("ViewConversationHistoryMenu", resourceCulture);
            }
        }
        
        public static string ViewHistoryMessage {
            get {
                return ResourceManager.GetString("ViewHistoryMessage", resourceCulture);
            }
        }
        
        public static string ViewNewMessage {
            get {
                return ResourceManager.GetString("ViewNewMessage", resourceCulture);
            }
        }
        
        public static string ViewProfileText {
            get {
                return ResourceManager.GetString("ViewProfileText", resourceCulture);
            }
        }
        
        public static string WindowDisplaySettingGroup {
            get {
                return ResourceManager.GetString("WindowDisplaySettingGroup", resourceCulture);
            }
        }
        
        public static string WorkingInModelCaption {
            get {
                return ResourceManager.GetString("WorkingInModelCaption", resourceCulture);
            }
        }
        
        public static string WorksharingNotificationTabHeader {
            get {
                return ResourceManager.GetString("WorksharingNotificationTabHeader", resourceCulture);
            }
        }
        
        public static string WorksharingNotificationTooltip {
            get {
                return ResourceManager.GetString("WorksharingNotificationTooltip", resourceCulture);
            }
        }
    }
}
