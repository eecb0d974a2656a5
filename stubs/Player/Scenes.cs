// The host's part that the Unity scenes would be: each scene as a short list of objects, their components and the
// inspector values that matter. Whatever a list leaves out is wired by SceneBuilder as DESIGN.md says: a field of a
// project component type gets the scene's instance, any other engine field gets a new object "<Component>.<field>"
// under the component's object (GameObjects start inactive, widgets active). A later issue extends a list here.
//
// Values: plain strings, bools and numbers; V.Ref("name") = an object of the list, or "Component.field" = the object
// that field of a scene component holds (one object shared by two scripts); V.Refs(...) for lists; V.Data("name") =
// TextAsset src/Assets/Data/<name>.*; V.Shown = the object made for the field starts active; V.Disabled = its widget
// starts not interactable; V.Options(...) = its Dropdown's options; V.Label("text") = its Text.
// An object named "<Component>.<field>" in a list is what that field gets (a prefab or panel the list describes).
//
// Components not placed in any scene: ErrorsParser, CreatePDF, TelepathyLabItem, SQLCipherManager (Login.SQLiteManager)
// and XmlParser are made with `new` by the code; Error, result, TicketUI, DSNCategoryUI, ECMReportItem,
// ComparedECMReportsItem, UnguidedServiceServiceReportItem are rows of prefabs (field wiring makes them); MachineInfo
// holds statics only; RefreshTokeCookiesnModule is empty; RandIModule/RandIElement, Rotate, Drag, dontDestroyTest
// belong to no screen of these scenes; Rotation sits on a model's parent (the 3D models' issue places it).
using System.Collections.Generic;
using System.Linq;

namespace Player
{
    public static class Scenes
    {
        /// <summary>The APIM subscription key and sign-in client id that the inspector would hold (the server stand-in's).</summary>
        public const string ApiKey = "standin-subscription-key";
        public const string ClientId = "field-technician";

        public static readonly Scene Policy = new Scene("Policy")
        {
            new Obj("PolicyChecker", "PolicyChecker") { ["agree"] = V.Disabled, ["optionsPanel"] = V.Shown },
            // the policy's text (LanguagesManager.Start fills PrivacyPolicyGrid in the "Policy" and "main" scenes)
            new Obj("LanguagesManager", "LanguagesManager")
            {
                ["languagesExcel"] = V.Data("Languages"),
                ["PrivacyExcel"] = V.Data("PrivacyPolicy"),
                ["EULAExcel"] = V.Data("EULA"),
                ["PrivacyPolicyGrid"] = V.Shown,
                ["EULAGrid"] = V.Shown,
            },
        };

        public static readonly Scene Login = new Scene("Login")
        {
            new Obj("Login", "Login", "Token", "WebRequestsHandler")
            {
                ["Login.Production"] = false,
                ["Login.QA"] = false,
                ["Token.client_ID"] = ClientId,
                ["Token.UniWeb"] = V.Shown,
            },
            new Obj("UpdateApp", "UpdateApp"),
            new Obj("BlobsManager", "BlobsManager"),
        };

        public static readonly Scene Main = new Scene("main")
        {
            // the "Manager" object: the scripts reach each other here with GetComponent
            new Obj("Manager", "MachinesManagerModule", "MachinesUIModule", "AssetBundlesDownloader", "LanguagesManager",
                "ManualsDownloader", "ImagesDownloader", "MarkerLocations", "ArNormalSwitch", "SystemParts", "EditModel")
            {
                ["MachinesManagerModule.Key"] = ApiKey,
                ["MachinesManagerModule.UserPreferencesPage"] = V.Ref("UserPreferences"),
                ["MachinesManagerModule.UserPrefrenceManager"] = V.Ref("UserPreferences"),
                ["MachinesManagerModule.ErrorMSG"] = V.Shown,
                ["MachinesManagerModule.ErrorMSG2"] = V.Shown,
                ["MachinesUIModule.Pages"] = V.Refs("DownloadedPage", "JustAddedPage", "AvailablePage"),
                ["MachinesUIModule.ModelManager"] = V.Ref("ModelManager"),
                ["MachinesUIModule.TroubleshootingManager"] = V.Ref("TroubleshootingManager"),
                ["MachinesUIModule.TroubleshootingCamera"] = V.Ref("TroubleshootingCamera"),
                ["MachinesUIModule.PartsSearchManager"] = V.Ref("PartsSearchManager"),
                ["MachinesUIModule.PartsSearchCamera"] = V.Ref("PartsSearchCamera"),
                ["MachinesUIModule.DownloadMachinesLists"] = V.Ref("MachinesManagerModule.DownloadMachinesLists"),
                ["MachinesUIModule.JustAddedLists"] = V.Ref("MachinesManagerModule.JustAddedLists"),
                ["MachinesUIModule.LoadingProductPage"] = V.Ref("MachinesManagerModule.LoadingProductPage"),
                ["MachinesUIModule.SchematicsPanel"] = V.Ref("SchematicsPanel"),
                ["MachinesUIModule.WireTracingPanel"] = V.Ref("WireTracingPanel"),
                ["ManualsDownloader.Key"] = ApiKey,
                ["ManualsDownloader.ErrorMSG"] = V.Shown, // its own message ("Your data is updated"): SaveData clears the download page's
                ["ManualsDownloader.loadingPage"] = V.Ref("MachinesManagerModule.loadingPage"),
                ["LanguagesManager.languagesExcel"] = V.Data("Languages"),
                ["LanguagesManager.PrivacyExcel"] = V.Data("PrivacyPolicy"),
                ["LanguagesManager.EULAExcel"] = V.Data("EULA"),
                ["LanguagesManager.Calculator"] = V.Ref("Calculator"),
                ["EditModel.PartsSearchCamera"] = V.Ref("PartsSearchCamera"),
                ["EditModel.TroubleshootingCamera"] = V.Ref("TroubleshootingCamera"),
            },
            // the home screen's pages (MachinesUIModule.ShowTheRightPage switches them): the downloaded machines, the
            // machines just added to the catalogue, and the catalogue (families, types, search results, download page)
            new Obj("DownloadedPage"),
            new Obj("MachinesManagerModule.DownloadMachinesLists") { Parent = "DownloadedPage" },
            new Obj("MachinesManagerModule.GroupsList") { Parent = "DownloadedPage" },
            new Obj("JustAddedPage") { Active = false },
            new Obj("MachinesManagerModule.JustAddedLists") { Parent = "JustAddedPage" },
            new Obj("AvailablePage") { Active = false },
            new Obj("FamiliesScroll") { Parent = "AvailablePage" },
            new Obj("FamiliesViewport") { Parent = "FamiliesScroll" },
            new Obj("MachinesManagerModule.FamliesGrid") { Parent = "FamiliesViewport" },
            new Obj("TypesScroll") { Parent = "AvailablePage" },
            new Obj("TypesViewport") { Parent = "TypesScroll" },
            new Obj("MachinesManagerModule.MachinesTypesGrid") { Parent = "TypesViewport" },
            new Obj("SearchScroll") { Parent = "AvailablePage", Active = false },
            new Obj("SearchViewport") { Parent = "SearchScroll" },
            new Obj("MachinesManagerModule.MachinesSearchList") { Parent = "SearchViewport" },
            new Obj("DownloadPanel") { Parent = "AvailablePage" },
            new Obj("MachinesManagerModule.MachineDownloadPage") { Parent = "DownloadPanel", Active = false },
            new Obj("DownloadPageBody") { Parent = "MachinesManagerModule.MachineDownloadPage" },
            new Obj("DownloadPageHeader") { Parent = "DownloadPageBody", Content = true },
            new Obj("DownloadPageSerial") { Parent = "DownloadPageBody", Content = true },
            new Obj("DownloadPageSections") { Parent = "DownloadPageBody" },
            // the section toggles, named as CheckInfoTypesSelection reads them (the first two are always downloaded)
            new Obj("DownloadSectionsList") { Parent = "DownloadPageSections" },
            new Obj("TroubleshootingToggle", "Toggle") { Parent = "DownloadSectionsList", Content = true },
            new Obj("ManualsToggle", "Toggle") { Parent = "DownloadSectionsList", Content = true },
            new Obj("Toggle (1)", "Toggle") { Parent = "DownloadSectionsList", Content = true },
            new Obj("Toggle (2)", "Toggle") { Parent = "DownloadSectionsList", Content = true },
            new Obj("Toggle (3)", "Toggle") { Parent = "DownloadSectionsList", Content = true },
            new Obj("Toggle (4)", "Toggle") { Parent = "DownloadSectionsList", Content = true },
            new Obj("Toggle (5)", "Toggle") { Parent = "DownloadSectionsList", Content = true },
            new Obj("Toggle (6)", "Toggle") { Parent = "DownloadSectionsList", Content = true },
            // the machine's page, opened from a downloaded machine's row
            new Obj("ProductCanvas") { Active = false },
            new Obj("ProductPanel") { Parent = "ProductCanvas" },
            new Obj("MachinesManagerModule.MachinePage") { Parent = "ProductPanel", Content = true },
            new Obj("TroubleshootingManager", "UIManager", "ErrorsManager")
            {
                ["UIManager.manager"] = V.Ref("TroubleshootingManager"),
                ["ErrorsManager.Key"] = ApiKey,
                ["ErrorsManager.ServiceMeterReadingKey"] = ApiKey,
                ["ErrorsManager.MainManager"] = V.Ref("Manager"),
                ["ErrorsManager.partSearchPage"] = V.Ref("PartsSearch"),
                ["ErrorsManager.UserPrefrenceManager"] = V.Ref("UserPreferences"),
            },
            new Obj("ErrorsManager.errorLine", "Error") { Parent = "TroubleshootingManager", Active = false },
            new Obj("ErrorsManager.errorLineActive", "Error") { Parent = "TroubleshootingManager", Active = false },
            new Obj("LoadingCanvas"),
            // the machine page's lists of schematic PDFs and wire-tracing files: rows are copied from the list's first child
            new Obj("SchematicsPanel") { Active = false },
            new Obj("Content") { Parent = "SchematicsPanel" },
            new Obj("WireTracingPanel") { Active = false },
            new Obj("Content") { Parent = "WireTracingPanel" },
            new Obj("ModelManager", "ModelsManager"),
            new Obj("TroubleshootingCamera", "Camera", "Zoom"),
            new Obj("PartsSearchCamera", "Camera", "Zoom"),
            new Obj("PartsSearchManager", "PartSearch3D")
            {
                ["partsPage"] = V.Ref("PartsSearch"),
                ["NormalCamera"] = V.Ref("PartsSearchCamera"),
                ["Manager"] = V.Ref("Manager"),
            },
            // the parts search page; PartSearch3D moves its parent
            new Obj("PartsSearchPanel", "Move"),
            new Obj("PartsSearch", "PartsSearch") { Parent = "PartsSearchPanel", ["Manager"] = V.Ref("Manager") },
            new Obj("PartsSearch.partPrefab", "result") { Parent = "PartsSearch", Active = false, ["CartManager"] = V.Ref("CartManager"), ["partSearhManager"] = V.Ref("PartsSearch") },
            new Obj("PartsSearch.subPartPrefab", "result") { Parent = "PartsSearch", Active = false, ["CartManager"] = V.Ref("CartManager"), ["partSearhManager"] = V.Ref("PartsSearch") },
            new Obj("UserPreferences", "UserPreferences")
            {
                ["Manager"] = V.Ref("Manager"),
                ["languagesList"] = V.Options("English", "العربية", "Español", "Bahasa Indonesia", "中文", "Français", "Русский", "Português", "日本語", "Italiano", "Deutsch"),
                ["PreferencesSNList"] = V.Shown,
            },
            new Obj("PreferencesPanel") { Parent = "UserPreferences", Content = true },
            new Obj("HTMLViewer", "HTMLViewer") { ["webview"] = V.Shown },
            new Obj("GoogleAnalyticsManager", "GoogleAnalyticsManager"),
            new Obj("EBook2", "EBook2")
            {
                ["Manager"] = V.Ref("Manager"),
                ["grids"] = V.Refs("EBook2.grids[0]", "EBook2.grids[1]", "EBook2.grids[2]", "EBook2.grids[3]"),
            },
            new Obj("EBook2.grids[0]") { Parent = "EBook2" },
            new Obj("Content") { Parent = "EBook2.grids[0]" },
            new Obj("EBook2.grids[1]") { Parent = "EBook2" },
            new Obj("Content") { Parent = "EBook2.grids[1]" },
            new Obj("EBook2.grids[2]") { Parent = "EBook2" },
            new Obj("Content") { Parent = "EBook2.grids[2]" },
            new Obj("EBook2.grids[3]") { Parent = "EBook2" },
            new Obj("Content") { Parent = "EBook2.grids[3]" },
            new Obj("ErrorsSideList", "HideUnNeededButtons"),
            new Obj("ServiceReportsManager", "ServiceReportsManager") { ["MobileBrowser"] = V.Shown },
            new Obj("ServiceReportsOnlineViewer", "ServiceReportsOnlineViewer") { ["MobileBrowser"] = V.Shown },
            new Obj("ServiceReportsFilter", "ServiceReportsFilter")
            {
                ["ReportType"] = V.Options("ALL", "Guided", "UnGuided"),
                ["IsItResolved"] = V.Options("ALL", "Resolved", "Not Resolved"),
            },
            new Obj("ProcedureFeedBack", "ProcedureFeedBack"),
            new Obj("ImagesListManager", "ImagesListManager") { ["WebViewMobile"] = V.Shown },
            new Obj("LoadImageModule", "LoadImageModule", "CameraManager", "FileImporter"),
            // service reports: the unguided report's panel and its item prefab (each item has its own photos list); the
            // reports screens' lists; each viewer's StepObj is child 0 of its own steps list
            new Obj("ServiceReportsManager.SeriveReportHTMLViewer") { Active = false },
            new Obj("ServiceReportsManager.UnguidedScrollList") { Parent = "ServiceReportsManager.SeriveReportHTMLViewer" },
            new Obj("ServiceReportsManager.UnguidedItem", "UnguidedServiceServiceReportItem") { Active = false },
            new Obj("UnguidedServiceServiceReportItem.imagesList", "ImagesListManager") { Parent = "ServiceReportsManager.UnguidedItem", ["WebViewMobile"] = V.Shown },
            new Obj("ImagesListManager.ImagesList") { Parent = "UnguidedServiceServiceReportItem.imagesList" },
            new Obj("ImagesListManager.ImagesList") { Parent = "ImagesListManager" },
            new Obj("ServiceReportsManager.ServiceReportsScreen") { Active = false },
            new Obj("ServiceReportsManager.AllReportsScrollList") { Parent = "ServiceReportsManager.ServiceReportsScreen" },
            new Obj("ServiceReportsManager.ReportViewer") { Active = false },
            new Obj("ReportSteps") { Parent = "ServiceReportsManager.ReportViewer" },
            new Obj("ServiceReportsManager.StepObj") { Parent = "ReportSteps", Active = false },
            new Obj("StepAttachments") { Parent = "ServiceReportsManager.StepObj" },
            new Obj("ServiceReportsManager.MainImages", "Text") { Parent = "ServiceReportsManager.ReportViewer" },
            new Obj("MainAttachments") { Parent = "ServiceReportsManager.MainImages" },
            new Obj("ServiceReportsOnlineViewer.AllReportsScrollList"),
            new Obj("ServiceReportsOnlineViewer.ReportViewer") { Active = false },
            new Obj("OnlineReportSteps") { Parent = "ServiceReportsOnlineViewer.ReportViewer" },
            new Obj("ServiceReportsOnlineViewer.StepObj") { Parent = "OnlineReportSteps", Active = false },
            new Obj("OnlineStepAttachments") { Parent = "ServiceReportsOnlineViewer.StepObj" },
            new Obj("ServiceReportsOnlineViewer.MainImages", "Text") { Parent = "ServiceReportsOnlineViewer.ReportViewer" },
            new Obj("OnlineMainAttachments") { Parent = "ServiceReportsOnlineViewer.MainImages" },
            new Obj("SidePanelManager", "SidePanelManager"),
            new Obj("ECMReportsManager", "ECMReportsManager") { ["Key"] = ApiKey },
            new Obj("FileBrowserSimple", "FileBrowserSimple"),
            new Obj("NotificationBarManager", "NotificationBarManager"),
            new Obj("Calculator", "TorqueParser")
            {
                ["Manager"] = V.Ref("Manager"),
                ["drop1"] = V.Shown,
                ["drop2"] = V.Shown,
                ["ExcelAssetBolts"] = V.Data("ExcelAssetBolts"),
                ["ButtonHeadScrews"] = V.Data("ButtonHeadScrews"),
                ["MachineScrews"] = V.Data("MachineScrews"),
                ["GetFasteners"] = V.Data("GetFasteners"),
                ["FlareFittings"] = V.Data("FlareFittings"),
                ["FlareDegree"] = V.Data("FlareDegree"),
                ["RingFaceSeal"] = V.Data("RingFaceSeal"),
                ["ThreadedDrain"] = V.Data("ThreadedDrain"),
                ["TaperedPipe"] = V.Data("TaperedPipe"),
                ["AirBrake"] = V.Data("AirBrake"),
                ["AirConditioning"] = V.Data("AirConditioning"),
                ["BulkHeadNuts"] = V.Data("BulkHeadNuts"),
                ["metric"] = V.Ref("Metric"),
                ["english"] = V.Ref("English"),
            },
            // the calculator's unit toggles (children 0 and 1 of its toggle group) and its category rows
            new Obj("TorqueParser.toggleGroup") { Parent = "Calculator" },
            new Obj("Metric", "Toggle") { Parent = "TorqueParser.toggleGroup" },
            new Obj("English", "Toggle") { Parent = "TorqueParser.toggleGroup" },
            TorqueRows("Nuts and Bolts", "Machine Screws", "Button Head and Set Screws", "G.E.T Fasteners", "37 Degree Flare Fittings",
                "45 Flare Degree Fittings", "O-Ring Face Seal Fittings", "Straight Threaded Drain Plug", "Tapered Pipe Thread Fittings",
                "Air Brake Fittings", "Air Conditioning Fittings", "Bulkhead Nuts"),
            new Obj("ConvertToDateTimeFormat", "InputField", "ConvertToDateTimeFormat"),
            new Obj("CartManager", "CartManager"),
            new Obj("ContactUs", "ContactUs"),
            new Obj("TelepathyLabManager", "TelepathyLabManager")
            {
                ["username"] = "dsn-user",
                ["pass"] = "dsn-pass",
                ["TicketsList"] = V.Shown,
                ["SubCategoriesListObj"] = V.Shown,
            },
            // the category list: child 0 is its heading, the rows follow
            new Obj("TelepathyLabManager.CategoriesListObj") { Parent = "TelepathyLabManager" },
            new Obj("DSN categories", "Text") { Parent = "TelepathyLabManager.CategoriesListObj", Label = "Categories" },
            new Obj("PVZPlayer", "PVZPlayer") { ["Zipper"] = V.Ref("Zipper") },
            new Obj("Zipper", "Zipper"),
            new Obj("RemoteTroubleshoot", "RemoteTroubleshoot") { ["document"] = V.Data("document") },
            new Obj("DeveloperMode", "DeveloperMode"),
            new Obj("ColorsPanel", "ColorsPanel"),
            // the download page's group list; a new group's name is typed into GroupNameField
            new Obj("DropDownModule", "Dropdown", "DropDownModule"),
            new Obj("GroupNameField", "InputField") { Parent = "DropDownModule" },
            new Obj("DropDownModule.GroupName", "Text") { Parent = "GroupNameField" },
            new Obj("ResizeGrid", "GridLayoutGroup", "ResizeGrid"),
            new Obj("MapLocator", "MapLocator"),
            new Obj("BlobsManager", "BlobsManager"),
            new Obj("BundlesManager", "BundlesManager"),
            new Obj("LoadAssetFromAssetBundle", "LoadAssetFromAssetBundle"),
            new Obj("GoogleAnalyticWindows", "GoogleAnalyticWindows"),
        };

        public static readonly Scene Loading = new Scene("loading")
        {
            new Obj("LoadingPage", "LoadingPage"),
        };

        public static readonly List<Scene> All = new List<Scene> { Policy, Login, Main, Loading };

        /// <summary>Rows of the torque calculator, beside its Controller: each holds the label Text that its button hands to CheckTheInputs.</summary>
        static Obj[] TorqueRows(params string[] labels)
        {
            return labels.SelectMany(l => new[] { new Obj("Torque row " + l) { Parent = "Calculator" }, new Obj(l, "Text") { Parent = "Torque row " + l, Label = l } }).ToArray();
        }

        public static void Add(this Scene scene, Obj[] objects) { foreach (var o in objects) scene.Add(o); }
    }
}
