/*
 * Drives a UI Toolkit login screen with four panels: login, sign-up, password reset and account
 * deletion. Start looks up every element by name, wires the click and Enter-key handlers, and may
 * try an automatic login from credentials saved in preferences. Each form checks its inputs
 * locally, disables its button and sends a WebRequest; a callback or coroutine then updates a
 * status label and re-enables the button. A successful login stores the user and token in
 * AppSession and loads the next scene. SaveLoginData and LoadLoginData write and read the same
 * preference keys, using the same encryption key.
 */
using System.ComponentModel;
using System.Collections;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;
using Dravinor.Networking;
using Dravinor;
using Dravinor.Base;
using Dravinor.Data;
using Dravinor.Models;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using Misc;
using loginSettings = Dravinor.AppPreferences.User.Login;

public class LoginController : MonoBehaviour
{
    /// <summary>
    /// Assigned in the inspector; Start reads its root element first, so every lookup below depends
    /// on it.
    /// </summary>
    [SerializeField] private UIDocument document;
    private VisualElement             loginContainer;
    private VisualElement             signupContainer;
    private VisualElement             resetPasswordContainer;
    private VisualElement             deleteAccountContainer;
    private InputField                loginEmailField;
    private InputField                loginPasswordField;
    private CustomButton              showPasswordToggleButton;
    private Label                     loginErrorMessage;
    private CustomButton              loginButton;
    private Button                    signupNavigateButton;
    private Button                    resetPasswordNavigateButton;
    private Button                    deleteAccountNavigateButton;
    private CustomToggle              rememberMeToggle;
    private InputField                signupEmailInput;
    private InputField                signupPasswordInput;
    private InputField                signupConfirmPasswordField;
    private InputField                signupDisplayNameInput;
    private InputField                signupFirstNameInput;
    private InputField                signupLastNameInput;
    private InputField                signupInstitutionInput;
    private InputField                signupTitleInput;
    private Label                     signupErrorMessage;
    private Button                    signupButton;
    private Button                    loginNavigateButton1;
    private VisualElement             resetPasswordFormContainer;
    private InputField                resetPasswordEmailField;
    private InputField                resetPasswordCodeField;
    private InputField                resetPasswordPasswordField;
    private Label                     resetPasswordResult;
    private Label                     sendCodeResult;
    private Button                    sendCodeButton;
    private Button                    resetPasswordButton;
    private Button                    loginNavigateButton2;
    private InputField                deleteAccountEmailField;
    private Button                    deleteAccountButton;
    private Button                    loginNavigateButton3;
    private Label                     deleteAccountErrorMessage;
    /// <summary>
    /// Shared by the login and sign-up flows: shown when a request starts and hidden by whichever
    /// callback ends it.
    /// </summary>
    private SpinningWheel             spinner;
    /// <summary>
    /// Used for login-failure prompts and the new-version countdown; its yes/no answer reaches
    /// UpdateVersionIfUserAgreed through the event wired in Start.
    /// </summary>
    private Dialog                    dialog;

    /// <summary>
    /// Fills the login fields only when both environment variables are non-empty. The WithoutNotify
    /// setters avoid firing change callbacks. Start calls this before reading saved login data, so
    /// a saved user name can still replace the email field afterwards.
    /// </summary>
    private void FillLoginFieldsWithEnvironmentVariables()
    {
        // Get environment variables.
        string username = System.Environment.GetEnvironmentVariable("OBVANEX_USERNAME");
        string password = System.Environment.GetEnvironmentVariable("OBVANEX_PASSWORD");
        if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
        {
            loginEmailField.SetDefaultStringWithoutNotify(username);
            loginPasswordField.SetDefaultStringWithoutNotify(password);
        }
    }

    public void Start()
    {
        var root = document.rootVisualElement;

        loginContainer                = root.Q<VisualElement>("login-container");
        signupContainer               = root.Q<VisualElement>("signup-container");
        resetPasswordContainer        = root.Q<VisualElement>("reset-password-container");
        deleteAccountContainer        = root.Q<VisualElement>("delete-account-container");

        loginEmailField               = root.Q<InputField>("login-email-input");
        loginPasswordField            = root.Q<InputField>("login-password-input");
        showPasswordToggleButton      = loginPasswordField.Q<CustomButton>(null,".custom-button");
        loginErrorMessage             = root.Q<Label>("login-error-message");
        // Every status label starts hidden and is shown only when a handler writes a message into
        // it.
        loginErrorMessage.Hide();
        loginButton                   = root.Q<CustomButton>("login-button");
        // The navigate buttons are CustomButton wrappers, and handlers attach to the inner
        // Button's clicked event.
        signupNavigateButton          = root.Q<CustomButton>("signup-navigate-button").Button;
        resetPasswordNavigateButton   = root.Q<CustomButton>("reset-password-navigate-button").Button;
        deleteAccountNavigateButton   = root.Q<CustomButton>("delete-account-navigate-button").Button;
        rememberMeToggle              = root.Q<CustomToggle>("cache-toggle");

        loginButton.Button.clickable.clicked        += OnLoginButtonClicked;
        signupNavigateButton.clicked                += OnSignUpNavigateClicked;
        resetPasswordNavigateButton.clicked         += OnResetPasswordNavigateClicked;
        deleteAccountNavigateButton.clicked         += OnDeleteAccountNavigateClicked;

        // Setting the stored value without notify keeps the callback below from writing the same
        // value straight back.
        rememberMeToggle.SetValueWithoutNotify(AppPreferences.User.Login.RememberMe.Get());
        // Each toggle change is saved at once. OnLogInSuccessful separately reads
        // rememberMeToggle.value to decide whether to save or clear the login data.
        rememberMeToggle.RegisterValueChangedCallback(evt => { AppPreferences.User.Login.RememberMe.Set(evt.newValue); });
        
        signupEmailInput              = root.Q<InputField>("signup-email-input");
        signupPasswordInput           = root.Q<InputField>("signup-password-input");
        signupConfirmPasswordField    = root.Q<InputField>("signup-confirm-password-input");
        signupFirstNameInput          = root.Q<InputField>("signup-first-name-input");
        signupLastNameInput           = root.Q<InputField>("signup-last-name-input");
        signupDisplayNameInput        = root.Q<InputField>("signup-display-name-input");
        signupInstitutionInput        = root.Q<InputField>("signup-institution-input");
        signupTitleInput              = root.Q<InputField>("signup-title-input");
        signupErrorMessage            = root.Q<Label>("signup-error-message");
        signupErrorMessage.Hide();

        signupButton                  = root.Q<CustomButton>("signup-button").Button;
        loginNavigateButton1          = root.Q<CustomButton>("login-navigate-button1").Button;

        loginNavigateButton1.clicked += OnLoginNavigateClicked;
        signupButton.clicked         += OnSignUpButtonClicked;

        resetPasswordFormContainer    = root.Q<VisualElement>("reset-password-form-container");
        // The code-and-new-password form stays hidden until SendCode gets a successful reply.
        resetPasswordFormContainer.Hide();
        resetPasswordEmailField       = root.Q<InputField>("reset-password-email-input");
        resetPasswordCodeField        = root.Q<InputField>("reset-password-code-input");
        resetPasswordPasswordField    = root.Q<InputField>("reset-password-password-input");
        resetPasswordResult           = root.Q<Label>("reset-password-error-message");
        resetPasswordResult.Hide();
        sendCodeResult                = root.Q<Label>("send-code-error-message");
        sendCodeResult.Hide();
        sendCodeButton                = root.Q<CustomButton>("send-code-button").Button;
        resetPasswordButton           = root.Q<CustomButton>("reset-password-button").Button;
        loginNavigateButton2          = root.Q<CustomButton>("login-navigate-button2").Button;

        deleteAccountEmailField       = root.Q<InputField>("delete-account-email-input");
        deleteAccountButton           = root.Q<CustomButton>("delete-account-button").Button;
        loginNavigateButton3          = root.Q<CustomButton>("login-navigate-button3").Button;
        deleteAccountErrorMessage     = root.Q<Label>("delete-account-error-message");
        deleteAccountErrorMessage.Hide();

        spinner                       = root.Q<SpinningWheel>("SpinningWheel");
        spinner.Hide();

        sendCodeButton.clicked        += OnSendCodeButtonClicked;
        loginNavigateButton2.clicked  += OnLoginNavigateClicked;
        resetPasswordButton.clicked   += OnResetPasswordClicked;
        loginNavigateButton3.clicked  += OnLoginNavigateClicked;
        deleteAccountButton.clicked   += OnDeleteAccountButtonClicked;

        dialog                        = root.Q<Dialog>("Dialog");
        // Wired once here; the dialog raises this event for every prompt it shows, including
        // failure messages.
        dialog.EvtOnUserResponded     += UpdateVersionIfUserAgreed;
        // Leaves only the login panel visible at startup.
        OpenContainer(loginContainer);

        // Enter in the email field runs the same validation path as the login button.
        // StopImmediatePropagation keeps any other handlers on this key-up from also reacting.
        loginEmailField.TextField.RegisterCallback<KeyUpEvent>(evt =>
        {
            Dravinor.Logger.LogWarning("Login keyup event fired!");
            if (evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter)
            {
                OnLoginButtonClicked();
                evt.StopImmediatePropagation();
            }
        });

        // Same Enter handling for the password field, so either field can submit the form.
        loginPasswordField.TextField.RegisterCallback<KeyUpEvent>(evt =>
        {
            if (evt.keyCode == KeyCode.Return || evt.keyCode == KeyCode.KeypadEnter)
            {
                OnLoginButtonClicked();
                evt.StopImmediatePropagation();
            }
        });

        FillLoginFieldsWithEnvironmentVariables();
        
        // When the session flag is set, the saved-credential step is skipped entirely and the
        // fields keep whatever the environment variables supplied.
        if (!AppSession.IsLoggedOutFromGallery)
        {
            // LoadLoginData returns (null, null) when no token is stored or it has expired, so
            // neither branch below runs in that case.
            var (auth, user) = LoadLoginData();
            if (user != null)
            {
                loginEmailField.SetDefaultStringWithoutNotify(user.Name);
            }
            
            if (auth != null)
            {
                // Auto-login uses the cached user and token instead of the typed password.
                LogIn(user, auth);
            }
            
            AppSession.IsLoggedOutFromGallery = false;
        }
    }
    
    /// <summary>
    /// Handles the dialog's answer: true opens a web page through Application.OpenURL, false only
    /// logs.
    /// </summary>
    private void UpdateVersionIfUserAgreed(bool userResponse)
    {
        if (userResponse)
        {
            Dravinor.Logger.LogDebug("User clicked yes!");
            Application.OpenURL("https://www.vendor.example/tech");
        }
        else
        {
            Dravinor.Logger.LogDebug("User clicked no!");
        }
    }

    /// <summary>
    /// Hides all four panels, then shows the target, so exactly one panel is visible when the
    /// target is one of them.
    /// </summary>
    private void OpenContainer(VisualElement container)
    {
        loginContainer.style.display = DisplayStyle.None;
        signupContainer.style.display = DisplayStyle.None;
        resetPasswordContainer.style.display = DisplayStyle.None;
        deleteAccountContainer.style.display = DisplayStyle.None;
        container.style.display = DisplayStyle.Flex;
    }

    /// <summary>
    /// Only checks that both fields are non-empty; whether the credentials are correct is left to
    /// the server's reply.
    /// </summary>
    private void OnLoginButtonClicked()
    {
        string errorMessage = null;
        if (loginEmailField.IsEmpty() || loginPasswordField.IsEmpty())
        {
            errorMessage = "Please enter your email and password";
        }

        if (errorMessage == null)
        {
            LogIn();
        }
        else
        {
            loginErrorMessage.text = errorMessage;
            loginErrorMessage.Show();
            // Dark red-orange error colour, repeated for every error label in this class.
            loginErrorMessage.style.color = new Color(191f/255f, 38f/255f, 0f/255f, 255f/255f);
        }
    }

    /// <summary>
    /// Manual login sends the typed email and password with the client version, platform and
    /// edition. The login button stays disabled until OnLogInFailed re-enables it or a scene change
    /// replaces the screen.
    /// </summary>
    private void LogIn()
    {
        spinner.Show();
        loginButton.Button.SetEnabled(false);

        var data = new LoginRequest
        {
            email      = loginEmailField.value,
            password   = loginPasswordField.value,
            client_version = AppInfo.AppVersion,
            platform   = "PC",
            edition    = "studio"
        };
        // The request runs as its own coroutine with no yield here; the outcome arrives only
        // through OnLogInSuccessful or OnLogInFailed.
        new WebRequest(CoreApi.User.LogIn, data, null, 180, 3, null, null, OnLogInSuccessful, OnLogInFailed).Send().StartAsCoroutine();
    }

    /// <summary>
    /// Automatic login installs the cached user and token in AppSession first, then requests user
    /// details. Success of that request is taken to mean the stored token still works.
    /// </summary>
    private void LogIn(UserModel user, AuthenticationResult auth)
    {
        spinner.Show();
        loginButton.Button.SetEnabled(false);

        SingletonBehaviour<AppSession>.Instance.SetSession(user, auth);
        new WebRequest(CoreApi.User.GetDetails, null, null, 180, 3, null, null, OnTestAuthSuccessful, OnTestAuthFailed)
                                               .Send()
                                               .StartAsCoroutine();
    }

    private void OnTestAuthSuccessful(WebRequest request)
    {
        spinner.Hide();
        loginErrorMessage.text = $"Logged in successfully! ";
        loginErrorMessage.Show();
        loginErrorMessage.style.color = Color.green;
        // No button re-enable is needed here, because loading the scene replaces this screen.
        SceneManager.LoadScene("DravinorGallery");
    }

    private void OnTestAuthFailed(WebRequest request)
    {
        spinner.Hide();
        loginErrorMessage.text = $"Automatic login failed with the request error: {request.Error} \n Please try manual login.";
        loginErrorMessage.Show();
        loginErrorMessage.style.color = new Color(191f/255f, 38f/255f, 0f/255f, 255f/255f);
        // Re-enabled only on failure, so the user can fall back to typing credentials.
        loginButton.Button.SetEnabled(true);
    }

    /// <summary>
    /// Parses the reply's data object: data.user becomes the UserModel, and the access token,
    /// refresh token and expires_in value become the AuthenticationResult keyed by the user's
    /// email.
    /// </summary>
    private void OnLogInSuccessful(WebRequest loginRequest)
    {
        loginErrorMessage.text = $"Logged in successfully! {loginRequest.GetResultField<string>("message")}";
        loginErrorMessage.Show();
        loginErrorMessage.style.color = Color.green;
        
        JObject result            = loginRequest.GetResult<JObject>();
        JObject data              = result.Value<JObject>("data");
        UserModel user            = new UserModel(result.Value<JObject>("data").Value<JObject>("user"), null);
        AuthenticationResult auth = new AuthenticationResult(user.Email, data["access_token"].Value<string>(), data["refresh_token"].Value<string>(),
                                                             data["expires_in"].Value<long>());

        SingletonBehaviour<AppSession>.Instance.SetSession(user, auth);
        // With remember-me on, the session is persisted for the next Start. With it off, the
        // stored entries are cleared, so LoadLoginData later finds no token.
        if (rememberMeToggle.value)
        {
            SaveLoginData(user, auth);
        }
        else
        {
            AppPreferences.User.Login.Clear();
        }

        // A "detail" field on a successful reply defers the scene change to DelayedLogin's
        // countdown prompt. The spinner stays visible until that coroutine hides it.
        if (loginRequest.GetResultField<string>("detail") != null)
        {
            StartCoroutine(DelayedLogin());
            return;
        }
        
        spinner.Hide();
        SceneManager.LoadScene("DravinorGallery");
    }

    private void OnLogInFailed(WebRequest loginRequest)
    {
        // The server's "detail" text is both the label message and the starting point of the
        // dialog text.
        loginErrorMessage.text = loginRequest.GetResultField<string>("detail");
        loginErrorMessage.Show();
        loginErrorMessage.style.color = new Color(191f/255f, 38f/255f, 0f/255f, 255f/255f);
        dialog.Title = "Connection Failure";
        // Substring checks choose extra guidance for the dialog, and the first match wins. For
        // example, a detail containing both "outdated" and "not confirmed" gets the install-latest
        // wording.
        if (loginErrorMessage.text.Contains("outdated") || loginErrorMessage.text.Contains("not supported"))
        {
            dialog.PromptWithMessage(loginErrorMessage.text + ". Please install the latest version available on our website.");
        }
        else if (loginErrorMessage.text.Contains("User account is not confirmed"))
        {
            dialog.PromptWithMessage(loginErrorMessage.text + ". \nHaven't received verification email? Please email support@vendor.example for support.");
        }
        else if (loginErrorMessage.text.Contains("Error resending confirmation"))
        {
            dialog.PromptWithMessage(loginErrorMessage.text + ". \nPlease email support@vendor.example for support.");
        }
        else
        {
            dialog.PromptWithMessage(loginErrorMessage.text);
        }
        spinner.Hide();
        loginButton.Button.SetEnabled(true);
    }

    /// <summary>
    /// The checks run in order and each failing one overwrites the message. If the passwords differ
    /// and the email is invalid, only "Email is not valid" is shown.
    /// </summary>
    private void OnSignUpButtonClicked()
    {
        string errorMessage = null;
        if (    signupEmailInput.IsEmpty() || signupPasswordInput.IsEmpty() || signupConfirmPasswordField.IsEmpty() ||
                signupFirstNameInput.IsEmpty() || signupLastNameInput.IsEmpty() || signupDisplayNameInput.IsEmpty())
        {
            errorMessage = "Please enter all required fields";
        }

        if (signupPasswordInput.value != signupConfirmPasswordField.value)
        {
            errorMessage = "Password and confirm password not match";
        }

        if (!signupEmailInput.value.IsEmailAddress())
        {
            errorMessage = "Email is not valid";
        }

        // Show error
        if (errorMessage != null)
        {
            signupErrorMessage.text = errorMessage;
            signupErrorMessage.Show();
            signupErrorMessage.style.color = new Color(191f/255f, 38f/255f, 0f/255f, 255f/255f);
            return;
        }

        // Stays disabled until the SignUp coroutine finishes, whichever way it ends.
        signupButton.SetEnabled(false);
        var signUpData = new SignUpData();
        signUpData.email              = signupEmailInput.value;
        signUpData.password           = signupPasswordInput.value;
        signUpData.first_name         = signupFirstNameInput.value;
        signUpData.last_name          = signupLastNameInput.value;
        signUpData.display_name       = signupDisplayNameInput.value;
        signUpData.institution        = signupInstitutionInput.value;
        signUpData.professional_title = signupTitleInput.value;
        StartCoroutine(SignUp(signUpData));
    }

    /// <summary>
    /// Only an exact empty string is rejected; whitespace-only input goes to the server.
    /// </summary>
    private void OnSendCodeButtonClicked()
    {
        string errorMessage = null;
        if (resetPasswordEmailField.value == "")
        {
            errorMessage = "Please enter your email.";
        }
        // Show error
        if (errorMessage != null)
        {
            sendCodeResult.text = errorMessage;
            sendCodeResult.style.color = new Color(191f / 255f, 38f / 255f, 0f / 255f, 255f / 255f);
            sendCodeResult.Show();
            return;
        }

        sendCodeButton.SetEnabled(false);
        var resetPasswordData = new ResetPasswordRequest
        {
            email = resetPasswordEmailField.value
        };
        StartCoroutine(SendCode(resetPasswordData));
    }

    private void OnDeleteAccountButtonClicked()
    {
        string errorMessage = null;
        if (deleteAccountEmailField.value == "")
        {
            errorMessage = "Please enter your email.";
        }
        // Show error
        if (errorMessage != null)
        {
            deleteAccountErrorMessage.text = errorMessage;
            deleteAccountErrorMessage.style.color = new Color(191f / 255f, 38f / 255f, 0f / 255f, 255f / 255f);
            deleteAccountErrorMessage.Show();
            return;
        }

        // Disabled before the coroutine starts; DeleteAccount sends no request and does not
        // re-enable it.
        deleteAccountButton.SetEnabled(false);

        StartCoroutine(DeleteAccount(deleteAccountEmailField.value));
    }

    /// <summary>
    /// Later checks overwrite earlier ones, so with all three fields empty the user sees "Please
    /// enter a new password."
    /// </summary>
    private void OnResetPasswordClicked()
    {
        string errorMessage = null;
        if (resetPasswordEmailField.value == "")
        {
            errorMessage = "Please enter your email.";
        }
        if (resetPasswordCodeField.value == "")
        {
            errorMessage = "Please enter a verification code.";
        }
        if (resetPasswordPasswordField.value == "")
        {
            errorMessage = "Please enter a new password.";
        }
        // Show error
        if (errorMessage != null)
        {
            resetPasswordResult.text = errorMessage;
            resetPasswordResult.style.color = new Color(191f / 255f, 38f / 255f, 0f / 255f, 255f / 255f);
            resetPasswordResult.Show();
            return;
        }
        
        resetPasswordButton.SetEnabled(false);
        var resetPasswordData = new ConfirmPasswordRequest
        {
            email    = resetPasswordEmailField.value,
            code     = resetPasswordCodeField.value,
            password = resetPasswordPasswordField.value
        };
        StartCoroutine(ConfirmPassword(resetPasswordData));
    }

    /// <summary>
    /// Request bodies handed to WebRequest. These nested classes carry no logic and are only filled
    /// and sent by the handlers above.
    /// </summary>
    [System.Serializable]
    public class LoginRequest
    {
        public string email;
        public string password;
        public string client_version;
        public string platform;
        public string edition;
    }

    [System.Serializable]
    public class SignUpData
    {
        public string email;
        public string password;
        public string display_name;
        public string first_name;
        public string last_name;
        public string institution;
        public string professional_title;
    }

    [System.Serializable]
    public class ResetPasswordRequest
    {
        public string email;
    }
    
    [System.Serializable]
    public class ConfirmPasswordRequest
    {
        public string email;
        public string password;
        public string code;
    }

    private void OnSignUpNavigateClicked()
    {
        OpenContainer(signupContainer);
    }

    private void OnResetPasswordNavigateClicked()
    {
        OpenContainer(resetPasswordContainer);
    }
    
    private void OnLoginNavigateClicked()
    {
        OpenContainer(loginContainer);
    }

    private void OnDeleteAccountNavigateClicked()
    {
        OpenContainer(deleteAccountContainer);
    }

    /// <summary>
    /// Waits for the sign-up request to finish. On failure it shows the server's reason; on success
    /// it switches to the login panel with a verification notice.
    /// </summary>
    private IEnumerator SignUp(SignUpData signUpData)
    {
        spinner.Show();
        WebRequest webRequest = new WebRequest(CoreApi.User.SignUp, signUpData, null, 180, 3, null, null, null, null);
        yield return webRequest.Send();

        // Parse result
        if (webRequest.IsFailed)
        {
            // Falls back to the request's own Error when the reply has no "detail" field.
            string errorMessage = webRequest.GetResultField<string>("detail") ?? $"{webRequest.Error}";
            // A case-sensitive check: only messages containing "Password" with a capital P get the
            // length hint appended.
            if (errorMessage.Contains("Password"))
            {
                signupErrorMessage.text = errorMessage + ". Passwords must contain at least 8 characters.";
            }
            else
            {
                signupErrorMessage.text = errorMessage;
            }
            signupErrorMessage.style.color = new Color(191f / 255f, 38f / 255f, 0f / 255f, 255f / 255f);
            signupErrorMessage.Show();
        }
        else if (webRequest.IsSuccessful)
        {
            signupErrorMessage.text = "";
            signupErrorMessage.Hide();
            
            OpenContainer(loginContainer);
            
            loginErrorMessage.text = $"Sign up successful! Please check your email for verification before signing in.";
            loginErrorMessage.Show();
            loginErrorMessage.style.color = Color.green;
        }

        // Runs after either branch, and also when the request is neither failed nor successful, so
        // the form never stays locked.
        spinner.Hide();
        signupButton.SetEnabled(true);
    }

    /// <summary>
    /// Unlike SignUp, this shows no spinner; only the send-code button is disabled while waiting.
    /// </summary>
    private IEnumerator SendCode(ResetPasswordRequest data)
    {
        WebRequest webRequest = new WebRequest(CoreApi.User.ResetPassword, data, null, 180, 3, null, null, null, null);
        yield return webRequest.Send();
        // Parse result
        if (webRequest.IsFailed)
        {
            string errorMessage = webRequest.GetResultField<string>("detail");
            sendCodeResult.text = errorMessage;
            sendCodeResult.style.color = new Color(191f / 255f, 38f / 255f, 0f / 255f, 255f / 255f);
            sendCodeResult.Show();
        }
        else if (webRequest.IsSuccessful)
        {
            sendCodeResult.text = "Code sent! Please check your email.";
            sendCodeResult.style.color = Color.green;
            sendCodeResult.Show();
            // Reveals the code and new-password inputs only after the code has been sent.
            resetPasswordFormContainer.Show();
        }

        sendCodeButton.SetEnabled(true);
    }

    private IEnumerator ConfirmPassword(ConfirmPasswordRequest data)
    {
        WebRequest webRequest = new WebRequest(CoreApi.User.ConfirmPassword, data, null, 180, 3, null, null, null, null);
        yield return webRequest.Send();
        // Parse result
        if (webRequest.IsFailed)
        {
            string errorMessage = webRequest.GetResultField<string>("detail");
            resetPasswordResult.text = errorMessage;
            resetPasswordResult.style.color = new Color(191f / 255f, 38f / 255f, 0f / 255f, 255f / 255f);
            resetPasswordResult.Show();
        }
        else if (webRequest.IsSuccessful)
        {
            resetPasswordResult.text = "Reset password successful! Please login.";
            resetPasswordResult.style.color = Color.green;
            resetPasswordResult.Show();
        }

        // Success keeps the user on the reset panel; returning to login is left to the navigate
        // button.
        resetPasswordButton.SetEnabled(true);
    }

    /// <summary>
    /// Shows a fixed notice in the success colour and finishes after one frame without contacting
    /// the server.
    /// </summary>
    private IEnumerator DeleteAccount(string email)
    {
        deleteAccountErrorMessage.text = "Account deletion is temporarily disabled.";
        deleteAccountErrorMessage.style.color = Color.green;
        deleteAccountErrorMessage.Show();
        yield return null;
    }

    /// <summary>
    /// Shows a version prompt for about five seconds, then loads the scene. Closing the dialog or
    /// holding Enter skips the rest of the wait.
    /// </summary>
    private IEnumerator DelayedLogin()
    {
        dialog.Title             = "New Version Available";
        dialog.PromptWithMessage("New client version available! Please install the latest version available on our website.\n Login will proceed in 5 seconds.");
        // Decremented by 0.1 after each 0.1-second wait, which gives roughly 50 passes when
        // nothing interrupts it.
        float countdown = 5;
        bool enterPressed = false;
        while (countdown > 0 && !enterPressed)
        {
            // Input.GetKey detects a held key, so Enter still pressed from submitting the form can
            // end the wait on the first pass.
            if (dialog.IsVisible()==false || Input.GetKey(KeyCode.KeypadEnter) || Input.GetKey(KeyCode.Return))
            {
                enterPressed = true;
            }
            else
            {
                // CeilToInt rounds the countdown up for display: 4.3 shows as 5 and 0.05 as 1, so
                // 0 is never displayed.
                dialog.PromptWithMessage($"New client version available! Please install the latest version available on our website.\nLogin will proceed in {Mathf.CeilToInt(countdown)} seconds.");
                yield return new WaitForSeconds(0.1f);
                countdown -= 0.1f;
            }
        }
        spinner.Hide();
        SceneManager.LoadScene("DravinorGallery");
    }
    /// <summary>
    /// Stores the user's profile fields and the access token for LoadLoginData; the refresh token
    /// is not stored.
    /// </summary>
    private void SaveLoginData(UserModel user, AuthenticationResult auth)
    {
        loginSettings.UserId.Set(user.Id);
        loginSettings.UserName.Set(user.Name);
        loginSettings.DisplayName.Set(user.DisplayName);
        loginSettings.Email.Set(user.Email);
        loginSettings.Institution.Set(user.Institution);
        loginSettings.ProfessionalTitle.Set(user.ProfessionalTitle);
        loginSettings.ThumbnailPath.Set(user.ThumbnailFile.LocalPath);

        // The token is encrypted with the device identifier as the key, and LoadLoginData decrypts
        // it with the same value, so both must see the same identifier.
        loginSettings.AuthAccessToken.Set(EncryptionHelper.Encrypt(auth.GetAccessToken(), Dravinor.SystemInfo.DeviceUniqueIdentifier));
        // The expiry is stored as the time it falls due, in Unix seconds, since the preference
        // holds an int.
        loginSettings.AuthExpiry.Set((int)new System.DateTimeOffset(auth.GetExpiryTime()).ToUnixTimeSeconds());
    }

    /// <summary>
    /// Returns (auth, user) in that order, or (null, null) when nothing usable is stored; Start
    /// checks each half separately.
    /// </summary>
    private (AuthenticationResult, UserModel) LoadLoginData()
    {
        string accessToken = AppPreferences.User.Login.AuthAccessToken.Get();
        // An empty value means nothing was saved, or that OnLogInSuccessful cleared the entries.
        if (string.IsNullOrEmpty(accessToken))
        {
            return (null, null);
        }
        accessToken  = EncryptionHelper.Decrypt(accessToken, Dravinor.SystemInfo.DeviceUniqueIdentifier);
        
        int    authExpiry = AppPreferences.User.Login.AuthExpiry.Get();

        string userId = AppPreferences.User.Login.UserId.Get();
        string userName = AppPreferences.User.Login.UserName.Get();
        string displayName = AppPreferences.User.Login.DisplayName.Get();
        string email = AppPreferences.User.Login.Email.Get();
        string institution = AppPreferences.User.Login.Institution.Get();
        string title = AppPreferences.User.Login.ProfessionalTitle.Get();
        
        // Turns the stored due time back into a lifetime: a stored 1000 with now at 900 leaves 100
        // seconds, and a past due time gives zero or less.
        long remainingSeconds = authExpiry - System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        // Rebuilt without a refresh token and keyed by user name, using the remaining seconds as
        // its lifetime.
        var auth    = new AuthenticationResult(userName, accessToken, null, remainingSeconds);
        if (remainingSeconds <= 0 || auth.IsExpired())
        {
            return (null, null);
        }
        
        // Restores the profile from preferences; the thumbnail is rebuilt as a SyncableFile from
        // the saved local path and the profile-picture directory.
        UserModel user = new UserModel(userId, userName, displayName, null, null, 
                                       email, null, null, null, institution, 
                                       title, new SyncableFile(FileType.Undefined, null, UserModel.GetUserProfilePictureDir(), AppPreferences.User.Login.ThumbnailPath.Get(), false));
        return (auth, user);
    }
}
