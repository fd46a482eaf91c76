using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using Dravinor.Collections;
using Dravinor.Views;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
    public class LicensePanelController : Controller<LicensePanelView>
    {
        private Models.UserModel userModel;
        private GalleryWorkspaceController galleryWorkspaceParentController;

        // The licence URL: the OBVANEX_EULA_URL setting (as the API URLs are read), else the published file
        public string licenseS3Url = System.Environment.GetEnvironmentVariable("OBVANEX_EULA_URL") ?? "https://downloads.example/licenses/EULA+v0.1.pdf";

        // PlayerPrefs key used to track license agreement
        private const string LicenseAgreedKey = "LicenseAgreed";

        /// <summary>
        /// The licence panel is shown only when the stored agreement flag is missing or not 1.
        /// </summary>
        protected override void Init()
        {
            userModel = AppSession.CurrentUser;
            galleryWorkspaceParentController = ParentController as GalleryWorkspaceController;
            CheckLicense();
        }

        protected override void RegisterModels()
        {
            SubscribeTo(userModel);
        }

        protected override LicensePanelView InstantiateView()
        {
            return new LicensePanelView(primaryUIDocument);
        }

        protected override void RegisterViewEvents()
        {
            View.AgreeToLicense += AgreeToLicense;
            View.QuitApplication += QuitApplication;
            View.DownloadLicense += DownloadLicense;
        }

        protected override void UpdateOnChange()
        {

        }

        protected override void UpdatePerFrame()
        {

        }

        /// <summary>
        /// The flag is saved before the email is sent, so a failed send does not bring the panel
        /// back.
        /// </summary>
        private void AgreeToLicense()
        {
            // Store license agreement in PlayerPrefs
            PlayerPrefs.SetInt(LicenseAgreedKey, 1);
            // Save flushes to disk, so the agreement survives an abnormal exit.
            PlayerPrefs.Save();
            Logger.LogDebug("Agreed to license");

            // Send an email notification
            SendEmail("contact@company.example", "License Agreement Verification", "Obvanex License v0.1 at destination " + WebUtility.HtmlEncode(licenseS3Url) + " has been agreed to by user with email: " + WebUtility.HtmlEncode(AppSession.CurrentUser.Name));
        }

        private void QuitApplication()
        {
            Logger.LogDebug("Quit application");

            // Quit the application
            Application.Quit();
        }

        /// <summary>
        /// A missing key defaults to 0; any value other than 1 shows the panel.
        /// </summary>
        private void CheckLicense()
        {
            // Check if the user has already agreed to the license
            if (PlayerPrefs.GetInt(LicenseAgreedKey, 0) != 1)
            {
                View.ShowPanel();
            }
        }

        /// <summary>
        /// Saves into the Downloads folder under the user profile. An existing file with the same
        /// name is overwritten by WriteAllBytes.
        /// </summary>
        private void DownloadLicense()
        {
            // Get the Downloads folder path
            string downloadsPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Downloads", "Obvanex-EULA-v0.1.pdf");

            // Start the PDF download process
            StartCoroutine(DownloadPDF(licenseS3Url, downloadsPath));
        }

        // Coroutine to handle the PDF download and save it to a given path
        private IEnumerator DownloadPDF(string url, string savePath)
        {
            // using disposes the request after the coroutine finishes, whether the download
            // succeeds or fails.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(url))
            {
                yield return webRequest.SendWebRequest();

                // Check for errors
                if (webRequest.result == UnityWebRequest.Result.ConnectionError ||
                    webRequest.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError("Error downloading PDF: " + webRequest.error);
                }
                else
                {
                    // Save the downloaded file to the specified path
                    System.IO.File.WriteAllBytes(savePath, webRequest.downloadHandler.data);
                    Debug.Log("PDF downloaded and saved to: " + savePath);
                }
            }
        }

        /// <summary>
        /// Sends synchronously. Only SmtpException is caught and logged.
        /// </summary>
        public void SendEmail(string toEmail, string subject, string body)
        {
            // The sender and its app password are settings, so the client holds no password.
            string fromEmail = System.Environment.GetEnvironmentVariable("OBVANEX_SMTP_SENDER") ?? "sender@mailer.example";
            string appPassword = System.Environment.GetEnvironmentVariable("OBVANEX_SMTP_PASSWORD");
              
            // Create SMTP client
            SmtpClient smtp = new SmtpClient(System.Environment.GetEnvironmentVariable("OBVANEX_SMTP_HOST") ?? "smtp.gmail.com")
            {
                Port = 587,
                Credentials = new NetworkCredential(fromEmail, appPassword),
                EnableSsl = true
            };

            // Create mail message
            MailMessage mail = new MailMessage
            {
                From = new MailAddress(fromEmail),
                Subject = subject,
                Body = body,
                IsBodyHtml = true
            };
            mail.To.Add(toEmail);

            try
            {
                // Send email
                smtp.Send(mail);
                Debug.Log("Email sent successfully!");
            }
            catch (SmtpException ex)
            {
                Debug.LogError("Failed to send email: " + ex.Message);
            }
        }
    }
}
