namespace Common.Core.Properties {
    using System.Reflection;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Common.Core.Properties.Resources", typeof(Resources).GetTypeInfo().Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AddConnection {
            get {
                return ResourceManager.GetString("AddConnection", resourceCulture);
            }
        }

        public static string AddSecureConnection {
            get {
                return ResourceManager.GetString("AddSecureConnection", resourceCulture);
            }
        }

        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        public static string CannotChangePassword {
            get {
                return ResourceManager.GetString("CannotChangePassword", resourceCulture);
            }
        }

        public static string CannotConnectToServer {
            get {
                return ResourceManager.GetString("CannotConnectToServer", resourceCulture);
            }
        }

        public static string CannotDeleteDialog {
            get {
                return ResourceManager.GetString("CannotDeleteDialog", resourceCulture);
            }
        }

        public static string Certificate {
            get {
                return ResourceManager.GetString("Certificate", resourceCulture);
            }
        }

        public static string CheckNetworkStatus {
            get {
                return ResourceManager.GetString("CheckNetworkStatus", resourceCulture);
            }
        }

        public static string ChooseUser {
            get {
                return ResourceManager.GetString("ChooseUser", resourceCulture);
            }
        }

        public static string ConnectionErrorLongText {
            get {
                return ResourceManager.GetString("ConnectionErrorLongText", resourceCulture);
            }
        }

        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }

        public static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }

        public static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }

        public static string Enter {
            get {
                return ResourceManager.GetString("Enter", resourceCulture);
            }
        }

        public static string EnterLoginAndPassword {
            get {
                return ResourceManager.GetString("EnterLoginAndPassword", resourceCulture);
            }
        }

        public static string EnterYourMail {
            get {
                return ResourceManager.GetString("EnterYourMail", resourceCulture);
            }
        }

        public static string EnterYourPhone {
            get {
                return ResourceManager.GetString("EnterYourPhone", resourceCulture);
            }
        }

        public static string ErrorWhileKeyOpening {
            get {
                return ResourceManager.GetString("ErrorWhileKeyOpening", resourceCulture);
            }
        }

        public static string EstablishingSecureConnection {
            get {
                return ResourceManager.GetString("EstablishingSecureConnection", resourceCulture);
            }
        }

        public static string Execution {
            get {
                return ResourceManager.GetString("Execution", resourceCulture);
            }
        }

        public static string ForgotPasswordQuestion {
            get {
                return ResourceManager.GetString("ForgotPasswordQuestion", resourceCulture);
            }
        }

        public static string GetPassBy {
            get {
                return ResourceManager.GetString("GetPassBy", resourceCulture);
            }
        }

        public static string Key {
            get {
                return ResourceManager.GetString("Key", resourceCulture);
            }
        }

        public static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }

        public static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }

        public static string NoDataForSign {
            get {
                return ResourceManager.GetString("NoDataForSign", resourceCulture);
            }
        }

        public static string NotSpecifiedLower {
            get {
                return ResourceManager.GetString("NotSpecifiedLower", resourceCulture);
            }
        }

        public static string NotSpecifiedM {
            get {
                return ResourceManager.GetString("NotSpecifiedM", resourceCulture);
            }
        }

        public static string OrSignInBy {
            get {
                return ResourceManager.GetString("OrSignInBy", resourceCulture);
            }
        }

        public static string PasswordFrom {
            get {
                return ResourceManager.GetString("PasswordFrom", resourceCulture);
            }
        }

        public static string PasswordRecoveryForbidden {
            get {
                return ResourceManager.GetString("PasswordRecoveryForbidden", resourceCulture);
            }
        }

        public static string PasswordSending {
            get {
                return ResourceManager.GetString("PasswordSending", resourceCulture);
            }
        }

        public static string PasswordVerification {
            get {
                return ResourceManager.GetString("PasswordVerification", resourceCulture);
            }
        }

        public static string PhoneNumber {
            get {
                return ResourceManager.GetString("PhoneNumber", resourceCulture);
            }
        }

        public static string RememberMe {
            get {
                return ResourceManager.GetString("RememberMe", resourceCulture);
            }
        }

        public static string Responsible {
            get {
                return ResourceManager.GetString("Responsible", resourceCulture);
            }
        }

        public static string SecureGateway {
            get {
                return ResourceManager.GetString("SecureGateway", resourceCulture);
            }
        }

        public static string SecureGatewayPort {
            get {
                return ResourceManager.GetString("SecureGatewayPort", resourceCulture);
            }
        }

        public static string SendAgainQuestion {
            get {
                return ResourceManager.GetString("SendAgainQuestion", resourceCulture);
            }
        }

        public static string ServerSettings {
            get {
                return ResourceManager.GetString("ServerSettings", resourceCulture);
            }
        }

        public static string Share {
            get {
                return ResourceManager.GetString("Share", resourceCulture);
            }
        }

        public static string SignInBy {
            get {
                return ResourceManager.GetString("SignInBy", resourceCulture);
            }
        }

        public static string SigningIn {
            get {
                return ResourceManager.GetString("SigningIn", resourceCulture);
            }
        }

        public static string Sms {
            get {
                return ResourceManager.GetString("Sms", resourceCulture);
            }
        }

        public static string SuccessfullyConnected {
            get {
                return ResourceManager.GetString("SuccessfullyConnected", resourceCulture);
            }
        }

        public static string UserLogin {
            get {
                return ResourceManager.GetString("UserLogin", resourceCulture);
            }
        }

        public static string UserPassword {
            get {
                return ResourceManager.GetString("UserPassword", resourceCulture);
            }
        }

        public static string VerificationError {
            get {
                return ResourceManager.GetString("VerificationError", resourceCulture);
            }
        }

        public static string WebServiceAddress {
            get {
                return ResourceManager.GetString("WebServiceAddress", resourceCulture);
            }
        }

        public static string WrongEmail {
            get {
                return ResourceManager.GetString("WrongEmail", resourceCulture);
            }
        }
    }
}
