using Android.Host;
using Xunit;

namespace SpeedKop.Tests
{
    public class ContactTests : Phone
    {
        /// <summary>
        /// Every call overwrites all four fields and taps send, so a test can step through the
        /// checks one field at a time.
        /// </summary>
        static void Fill(string name, string surname, string email, string message)
        {
            Device.Type("editTextContactUsName", name);
            Device.Type("editTextContactUsSurname", surname);
            Device.Type("editTextContactUsEmail", email);
            Device.Type("editTextContactUsMessage", message);
            Device.Tap("btnContactUsSendMessage");
        }

        [Fact]
        public void ContactUs_ChecksFieldsInOrder()
        {
            Launch();
            Device.Tap("ll_btncontactus");
            // Each step fills one more field than the last, so the next error in order is the one
            // shown.
            Fill("", "", "", "");
            Assert.Equal("Please enter a name.", Text("textViewContactUsErrorDesc"));
            // A blank surname counts as missing, not as a name.
            Fill("Ann", " ", "", "");
            Assert.Equal("Please enter a surname.", Text("textViewContactUsErrorDesc"));
            Fill("Ann", "Lee", "", "");
            Assert.Equal("Please enter an email address.", Text("textViewContactUsErrorDesc"));
            // An address with nothing after the "@" is present but invalid, so it gets the second
            // email message.
            Fill("Ann", "Lee", "ann@", "");
            Assert.Equal("You have entered an invalid email address.", Text("textViewContactUsErrorDesc"));
            Fill("Ann", "Lee", "ann@example.com", "");
            Assert.Equal("Please enter a message.", Text("textViewContactUsErrorDesc"));
        }

        [Fact]
        public void ContactUs_OfflineShowsTheNoInternetNotice()
        {
            // No Online() here, so the device stays offline as the base class leaves it.
            Launch();
            Device.Tap("ll_btncontactus");
            Fill("Ann", "Lee", "ann@example.com", "Hello");
            Until(() => Text("textViewNFGeneralSubTitle") == "No Internet Access");
        }

        [Fact]
        public void ContactUs_SendsClosesAndPrefillsNextTime()
        {
            Online();
            Launch();
            // Waits until this device's user is stored, which needs the network and a position
            // from Online().
            Until(() => LocalDB.UserExists(Device.DeviceId));
            Device.Tap("ll_btncontactus");
            Fill("Ann", "Lee", "ann@example.com", "Hello there");
            Until(() => Text("textViewCUODMessage").StartsWith("Your message was successfully sent."));
            Device.Tap("btnCUODOkay");
            Assert.IsType<MainActivity>(Device.Top);
            // The message goes to the "v2/contactus" endpoint, and exactly once.
            Assert.Equal("Hello there", (string)Assert.Single(Service.Received("v2/contactus"))["message"]);

            // Opening the screen again fills name, surname and email from the last message sent.
            Device.Tap("ll_btncontactus");
            Assert.Equal(("Ann", "Lee", "ann@example.com"), (Text("editTextContactUsName"), Text("editTextContactUsSurname"), Text("editTextContactUsEmail")));
        }

        [Fact]
        public void ContactUs_QueuedWhenTheServiceIsDown()
        {
            Online();
            // With no token issued, the message is kept in the local ContactUs table instead of
            // being sent.
            Service.RefuseTokens = true;
            Launch();
            Device.Tap("ll_btncontactus");
            Fill("Ann", "Lee", "ann@example.com", "Hello");
            Until(() => Text("textViewCUODTitle") == "Contact Us");
            // Columns come back joined with "|" in the order selected.
            Assert.Equal(new[] { "ann@example.com|Hello|Ann|Lee" }, Sql("SELECT email, message, name, surname FROM ContactUs"));
        }

        [Fact]
        public void ContactUs_FailedPostClosesTheLoaderAndSaysSo()
        {
            Online();
            // The reply is cut off after one byte, so the post fails on the network.
            Service.DropPosts = true;
            Launch();
            Device.Tap("ll_btncontactus");
            Fill("Ann", "Lee", "ann@example.com", "Hello");
            Until(() => Text("textViewCUODMessage").StartsWith("Sorry, your message could not be sent."));
            // No "progress:" left on the screen means the loader was closed.
            Assert.DoesNotContain("progress:", Device.Screen());
        }

        [Fact]
        public void ContactUs_FacebookIconOpensThePageOutsideTheApp()
        {
            // Needs no network: the page is handed to an intent rather than loaded in the app.
            Launch();
            Device.Tap("ll_btncontactus");
            Device.Tap("ivFacebookIcon");
            Assert.True(Shown("intent outside the app: android.intent.action.VIEW https://www.facebook.com/"));
        }

        [Fact]
        public void UnitChosenInContactUs_IsShownOnTheMainScreen()
        {
            Launch();
            Device.Tap("ll_btncontactus");
            // The unit is picked from this screen's menu and must still hold after going up to the
            // main screen.
            Device.Menu("miles");
            Device.Up();
            Assert.Equal("mph", Text("txtunit"));
        }
    }
}
