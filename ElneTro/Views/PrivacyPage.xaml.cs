/*
 * Shows a fixed privacy policy as the text of a label that is named in XAML, and takes the page
 * off the navigation stack when the user leaves it without going back. The constructor loads the
 * XAML and then sets the label's text once. Nothing in this class changes the text after that.
 * OnDisappearing queues a check on the main thread instead of popping at once. Because of that
 * delay, the check reads the navigation and modal stacks as they are after the navigation that hid
 * the page has finished. The using for System.Linq is what supplies LastOrDefault for that check.
 */
using ElneTro.ViewModels;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElneTro.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPage : ContentPage
    {
        /// <summary>
        /// Popping the page here means that leaving it while it stays on top, such as by a tab
        /// switch, also removes it from the navigation stack. After the back button it is already
        /// gone, and a page pushed over it is on top once the push is done, so then nothing is
        /// popped; nor while a modal page, such as a notice, is shown over it.
        /// </summary>
        protected override void OnDisappearing()
        {
            // The base handler runs before the pop is requested, so the page's own disappearing
            // handling happens first.
            base.OnDisappearing();
            // PopAsync removes the page that is on top of the navigation stack when the call runs,
            // so it is called in a later turn, after a push has put its page on top, and only while
            // that is still this page and no modal page is shown, which it would close instead. The
            // returned task is not awaited, so any exception from the pop is not seen here.
            Device.BeginInvokeOnMainThread(() =>
            {
                // The last entry of NavigationStack is the page on top, and it is compared with
                // this page by reference. If the stack is empty, LastOrDefault returns null, so
                // the test is false and nothing is popped. Suppose the stack is [Home,
                // PrivacyPage] and the user switches tabs: the page is still last and no modal is
                // shown, so it is popped and the stack becomes [Home]. After a push the stack is
                // [Home, PrivacyPage, Details], and after the back button it is [Home]. In both of
                // those cases the page is not last, so nothing is popped.
                if (Navigation.NavigationStack.LastOrDefault() == this && Navigation.ModalStack.Count == 0)
                    Navigation.PopAsync();
            });
        }

        /// <summary>
        /// The page's binding context is a PrivacyViewModel created in XAML, and both the page
        /// title and the title view label bind to its Title. This constructor only has to fill in
        /// the policy text.
        /// </summary>
        public PrivacyPage ()
		{
			// InitializeComponent must come before any use of PrivacyPolicy. The field behind
			// x:Name is only assigned while the XAML loads, so touching it earlier throws a
			// NullReferenceException.
			InitializeComponent ();
            // The XAML leaves the label's Text empty, so this assignment is the only place the
            // policy text comes from. It is a verbatim string, so its line breaks show up in the
            // label as written. The blank lines are what separate paragraphs and headings on
            // screen. Inside this string a straight double quote has to be written twice, while
            // the curly quotes used throughout need no escaping. The label sits in a ScrollView,
            // so text of any length can be read by scrolling rather than being cut off.
            PrivacyPolicy.Text = @"This Privacy Policy (“Policy”) describes the policies and procedures on the collection, use, disclosure and protection of your information when you use our website located at food-delivery.example, affiliate sites, or JALROZA mobile applications (collectively, “JALROZA Eats Platform”) made available by JALROZA, LLC (“JALROZA”, “JALROZA Eats”, “JALROZA Marketing”, “Company”, “we”, “us” and “our”), a limited liability company located at 100 Example Avenue, Suite 200, Springfield, ST 00000.

The terms “you” and “your” refer to the user of the JALROZA Eats Platform. The term “Services” refers to any services offered by JALROZA Eats whether on the JALROZA Eats Platform or otherwise.

Please read this Policy before using the JALROZA Eats Platform or submitting any personal information to JALROZA Eats. This Policy is a part of and incorporated within, and is to be read along with, the Terms of Use.

Your Consent

By using the JALROZA Eats Platform and the Services, you agree and consent to the collection, transfer, use, storage, disclosure and sharing of your information as described and collected by us in accordance with this Policy. If you do not agree with the Policy, please do not use or access the JALROZA Eats Platform.

Policy Changes

We may occasionally update this Policy and such changes will be posted on this page. If we make any significant changes to this Policy we will endeavor to provide you with reasonable notice of such changes, such as via prominent notice on the JALROZA Eats Platform or to your email address on record and where required by applicable law, we will obtain your consent. To the extent permitted under the applicable law, your continued use of our Services after we publish or send a notice about our changes to this Policy shall constitute your consent to the updated Policy.

Links to Other Websites

The JALROZA Eats Platform may contain links to other websites. Any personal information about you collected whilst visiting such websites is not governed by this Policy. JALROZA Eats shall not be responsible for and has no control over the practices and content of any website accessed using the links contained on the JALROZA Eats Platform. This Policy shall not apply to any information you may disclose to any of our service providers/service personnel which we do not require you to disclose to us or any of our service providers under this Policy.

Information we collect from you

We will collect and process the following information about you:

Information you give us – This includes information submitted when you:

Create or update your JALROZA Eats account, which may include your name, email, phone number, login name and password, address, payment or banking information, date of birth and profile picture. If you sign in to the JALROZA Eats Platform through third-party sign-in services such as Facebook, Google Plus or Gmail or any other social networking or similar site (collectively, “SNS”), an option of which may be provided to you by JALROZA Eats at its sole discretion, you will be allowing us to pass through and receive from the SNS your log-in information and other user data; or
Provide content to us, which may include reviews, ordering details and history, favorite vendors, special merchant requests, contact information of people you refer to us and other information you provide on the JALROZA Eats Platform (“Your Content”).
Use our Services, we may collect and store information about you to process your requests and automatically complete forms for future transactions, including (but not limited to) your phone number, address, email, billing information and credit or payment card information.
Correspond with JALROZA Eats for customer support;
Participate in the interactive services offered by the JALROZA Eats Platform such as discussion boards, competitions, promotions or surveys, other social media functions or make payments etc., or
Enable features that require JALROZA Eats’s access to your address book or calendar;
Report problems for troubleshooting.
If you sign up to use our Services as a merchant or a delivery partner, we may collect location details, copies of government identification documents and other details including but not limited to phone and SMS details.

Information we collect about you – With regard to each of your visits to the JALROZA Eats Platform, we will automatically collect and analyze the following demographic and other information:

When you communicate with us (via email, phone, through the JALROZA Eats Platform or otherwise), we may maintain a record of your communication;
Location information: Depending on the Services that you use, and your app settings or device permissions, we may collect your real time information, or approximate location information as determined through data such as GPS, IP address;
Usage and Preference Information: We collect information as to how you interact with our Services, preferences expressed and settings chosen. JALROZA Eats Platform includes the JALROZA Eats advertising services (“Ad Services”), which may collect user activity and browsing history within the JALROZA Eats Platform and across third-party sites and online services, including those sites and services that include our ad pixels (“Pixels”), widgets, plug-ins, buttons, or related services or through the use of cookies. Our Ad Services collect browsing information including without limitation your Internet protocol (IP) address and location, your login information, browser type and version, date and time stamp, user agent, JALROZA Eats cookie ID (if applicable), time zone setting, browser plug-in types and versions, operating system and platform, and other information about user activities on the JALROZA Eats Platform, as well as on third party sites and services that have embedded our Pixels, widgets, plug-ins, buttons, or related services;
Transaction Information: We collect transaction details related to your use of our Services, and information about your activity on the Services, including the full Uniform Resource Locators (URL), the type of Services you requested or provided, comments, domain names, search results selected, number of clicks, information and pages viewed and searched for, the order of those pages, length of your visit to our Services, the date and time you used the Services, amount charged, details regarding application of promotional code, methods used to browse away from the page and any phone number used to call our customer service number and other related transaction details;
Device Information: We may collect information about the devices you use to access our Services, including the hardware models, operating systems and versions, software, file names and versions, preferred languages, unique device identifiers, advertising identifiers, serial numbers, device motion information and mobile network information. Analytics companies may use mobile device IDs to track your usage of the JALROZA Eats Platform;
Stored information and files: JALROZA Eats mobile application (JALROZA Eats app) may also access metadata and other information associated with other files stored on your mobile device. This may include, for example, photographs, audio and video clips, personal contacts and address book information. If you permit the JALROZA Eats app to access the address book on your device, we may collect names and contact information from your address book to facilitate social interactions through our services and for other purposes described in this Policy or at the time of consent or collection. If you permit the JALROZA Eats app to access the calendar on your device, we collect calendar information such as event title and description, your response (Yes, No, Maybe), date and time, location and number of attendees.
If you are a partner restaurant, merchant or a delivery partner, we will, additionally, record your calls with us made from the device used to provide Services, related call details, SMS details location and address details.

Information we receive from other sources –

We may receive information about you from third parties, such as other users, partners (including ad partners, analytics providers, search information providers), or our affiliated companies or if you use any of the other websites/apps we operate or the other Services we provide. Users of our Ad Services and other third-parties may share information with us such as the cookie ID, device ID, or demographic or interest data, and information about content viewed or actions taken on a third-party website, online services or apps. For example, users of our Ad Services may also be able to share customer list information (e.g., email or phone number) with us to create customized audience segments for their ad campaigns.
When you connect to the JALROZA Eats platform, you consent to our collection, storage, and use, in accordance with this Policy, of the information that you make available to us through the social media interface. This could include, without limitation, any information that you have made public through your social media account, information that the social media service shares with us, or information that is disclosed during the sign-in process. Please see your social media provider’s privacy policy and help center for more information about how they share information when you choose to connect your account.
If you are partner restaurant, merchant or a delivery partner, we may, additionally, receive feedback and rating from other users.

COOKIES

Our JALROZA Eats Platform and third parties with whom we partner, may use cookies, pixel tags, web beacons, mobile device IDs, “flash cookies” and similar files or technologies to collect and store information with respect to your use of the Services and third-party websites.

Cookies are small files that are stored on your browser or device by websites, apps, online media and advertisements. We use cookies and similar technologies for purposes such as:

Authenticating users;
Remembering user preferences and settings;
Determining the popularity of content;
Delivering and measuring the effectiveness of advertising campaigns;
Analyzing site traffic and trends, and generally understanding the online behaviors and interests of people who interact with our services.

A pixel tag (also called a web beacon or clear GIF) is a tiny graphic with a unique identifier, embedded invisibly on a webpage (or an online ad or email), and is used to count or track things like activity on a webpage or ad impressions or clicks, as well as to access cookies stored on users’ computers. We use pixel tags to measure the popularity of our various pages, features and services. We also may include web beacons in e-mail messages or newsletters to determine whether the message has been opened and for other analytics.

To modify your cookie settings, please visit your browser’s settings. By using our Services with your browser settings to accept cookies, you are consenting to our use of cookies in the manner described in this section.

We may also allow third parties to provide audience measurement and analytics services for us, to serve advertisements on our behalf across the Internet, and to track and report on the performance of those advertisements. These entities may use cookies, web beacons, SDKs and other technologies to identify your device when you visit the JALROZA Eats Platform and use our Services, as well as when you visit other online sites and services.

Please see our Cookie Policy for more information regarding the use of cookies and other technologies described in this section, including regarding your choices relating to such technologies.

Uses of your information

We use the information we collect for following purposes, including:

To provide, personalize, maintain and improve our products and services, such as to enable deliveries and other services, enable features to personalize your JALROZA Eats account;
To carry out our obligations arising from any contracts entered into between you and us and to provide you with the relevant information and services;
To administer and enhance the security of our JALROZA Eats Platform and for internal operations, including troubleshooting, data analysis, testing, research, statistical and survey purposes;
To provide you with information about services we consider similar to those that you are already using, or have inquired about, or may interest you. If you are a registered user, we will contact you by electronic means (e-mail or SMS or telephone) with information about these services;
To understand our users (what they do on our Services, what features they like, how they use them, etc.), improve the content and features of our Services (such as by personalizing content to your interests), process and complete your transactions, make special offers, provide customer support, process and respond to your queries;
To generate and review reports and data about, and to conduct research on, our user base and Service usage patterns;
To allow you to participate in interactive features of our Services, if any; or
To measure or understand the effectiveness of advertising we serve to you and others, and to deliver relevant advertising to you.
If you are a partner restaurant or merchant or delivery partner, to track the progress of delivery or status of the order placed by our customers.
to carry out academic research with academic partners.

We may combine the information that we receive from third parties with the information you give to us and information we collect about you for the purposes set out above. Further, we may anonymize and/or de-identify information collected from you through the Services or via other means, including via the use of third-party web analytic tools. As a result, our use and disclosure of aggregated and/or de-identified information is not restricted by this Policy, and it may be used and disclosed to others without limitation.

We analyze the log files of our JALROZA Eats Platform that may contain Internet Protocol (IP) addresses, browser type and language, Internet service provider (ISP), referring, app crashes, page viewed and exit websites and applications, operating system, date/time stamp, and clickstream data. This helps us to administer the website, to learn about user behavior on the site, to improve our product and services, and to gather demographic information about our user base as a whole.

Disclosure and Distribution of Your Information

We may share your information that we collect for following purposes:

With Service Providers: We may share your information with our vendors, consultants, marketing partners, research firms and other service providers or business partners, such as Payment processing companies, to support our business. For example, your information may be shared with outside vendors to send you emails and messages or push notifications to your devices in relation to our Services, to help us analyze and improve the use of our Services, to process and collect payments. We also may use vendors for other projects, such as conducting surveys or organizing sweepstakes for us.

With Partner Restaurants/Merchant: While you place a request to order food through the JALROZA Eats Platform, your information is provided to us and to the restaurants/merchants with whom you may choose to order. In order to facilitate your online food order processing, we provide your information to that restaurant/merchant in a similar manner as if you had made a food order directly with the restaurant. If you provide a mobile phone number, JALROZA Eats may send you text messages regarding the order’s delivery status.

With Academic Partners: We may share your information with our academic partners for the purpose of carrying out academic research.

With Other Users: If you are a delivery partner, we may share your name, phone number and/or profile picture (if applicable), tracking details with other users to provide them the Services.

For Crime Prevention or Investigation: We may share this information with governmental agencies or other companies assisting us, when we are:
Obligated under the applicable laws or in good faith to respond to court orders and processes; or
Detecting and preventing against actual or potential occurrence of identity theft, fraud, abuse of Services and other illegal acts;
Responding to claims that an advertisement, posting or other content violates the intellectual property rights of a third party;
Under a duty to disclose or share your personal data in order to enforce our Terms of Use and other agreements, policies or to protect the rights, property, or safety of the Company, our customers, or others, or in the event of a claim or dispute relating to your use of our Services. This includes exchanging information with other companies and organizations for the purposes of fraud detection and credit risk reduction.

For Internal Use: We may share your information with any present or future member of our “Group” (as defined below) or affiliates for our internal business purposes The term “Group” means, with respect to any person, any entity that is controlled by such person, or any entity that controls such person, or any entity that is under common control with such person, whether directly or indirectly, or, in the case of a natural person, any Relative of such person.

With Advertisers and advertising networks: We may work with third parties such as network advertisers to serve advertisements on the JALROZA Eats Platform and on third-party websites or other media (e.g., social networking platforms). These third parties may use cookies, JavaScript, web beacons (including clear GIFs), Flash LSOs and other tracking technologies to measure the effectiveness of their ads and to personalize advertising content to you.

DATA SECURITY PRECAUTIONS

We have in place appropriate technical and security measures to secure the information collected by us.

We use vaulting and tokenization services from third party service providers to protect the sensitive personal information provided by you. The third-party service providers with respect to our vault and tokenization services and our payment gateway and payment processing are compliant with the payment card industry standard (generally referred to as PCI compliant service providers).

Please be aware that the transmission of information via the internet is not completely secure. Although we will do our best to protect your personal data, we cannot guarantee the security of your data transmitted through the JALROZA Eats Platform. Once we have received your information, we will use strict physical, electronic, and procedural safeguards to try to prevent unauthorized access.

OPT-OUT

If you wish to withdraw your consent for the use and disclosure of your personal information in the manner provided in this Policy, please write to us at [•]. Please note that we may take time to process such requests, and your request shall take effect no later than 5 (Five) business days from the receipt of such request, after which we will not use your personal data for any processing unless required by us to comply with our legal obligations. We may not be able offer you any or all Services upon such withdrawal of your consent.

JALROZA PLATFORM SECURITY

If you have any queries relating to the processing or usage of information provided by you in connection with this Policy, please email us at support@food-delivery.example or write to us at the following address:

JALROZA, LLC
100 Example Avenue
Suite 200
Springfield, ST 00000

If you come across any abuse or violation of the Policy, please report to support@food-delivery.example.";
	    }
	}
}
