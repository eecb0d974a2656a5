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
                ["MachinesManagerModule.FamliesGrid"] = V.Shown,
                ["MachinesManagerModule.MachinesTypesGrid"] = V.Shown,
                ["MachinesUIModule.ModelManager"] = V.Ref("ModelManager"),
                ["MachinesUIModule.TroubleshootingManager"] = V.Ref("TroubleshootingManager"),
                ["MachinesUIModule.TroubleshootingCamera"] = V.Ref("TroubleshootingCamera"),
                ["MachinesUIModule.PartsSearchManager"] = V.Ref("PartsSearchManager"),
                ["MachinesUIModule.PartsSearchCamera"] = V.Ref("PartsSearchCamera"),
                ["MachinesUIModule.DownloadMachinesLists"] = V.Ref("MachinesManagerModule.DownloadMachinesLists"),
                ["MachinesUIModule.JustAddedLists"] = V.Ref("MachinesManagerModule.JustAddedLists"),
                ["MachinesUIModule.LoadingProductPage"] = V.Ref("MachinesManagerModule.LoadingProductPage"),
                ["ManualsDownloader.Key"] = ApiKey,
                ["ManualsDownloader.ErrorMSG"] = V.Ref("MachinesManagerModule.ErrorMSG"),
                ["ManualsDownloader.loadingPage"] = V.Ref("MachinesManagerModule.loadingPage"),
                ["LanguagesManager.languagesExcel"] = V.Data("Languages"),
                ["LanguagesManager.PrivacyExcel"] = V.Data("PrivacyPolicy"),
                ["LanguagesManager.EULAExcel"] = V.Data("EULA"),
                ["LanguagesManager.Calculator"] = V.Ref("Calculator"),
                ["EditModel.PartsSearchCamera"] = V.Ref("PartsSearchCamera"),
                ["EditModel.TroubleshootingCamera"] = V.Ref("TroubleshootingCamera"),
            },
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
            // its lists by child index: 0 parts (0 = rows), 1 sub-parts (0/0 = rows), 2 manuals (0 = rows); then the rows
            new Obj("PartsList") { Parent = "PartsSearch" },
            new Obj("PartsRows") { Parent = "PartsList" },
            new Obj("SubPartsList") { Parent = "PartsSearch", Active = false },
            new Obj("SubPartsView") { Parent = "SubPartsList" },
            new Obj("SubPartsRows") { Parent = "SubPartsView" },
            new Obj("PartsSearch.ManualsPanel") { Parent = "PartsSearch", Active = false },
            new Obj("ManualsRows") { Parent = "PartsSearch.ManualsPanel" },
            new Obj("PartsSearch.manualPrefab") { Parent = "PartsSearch", Active = false },
            new Obj("ManualButton", "Button") { Parent = "PartsSearch.manualPrefab" },
            new Obj("MediaTitle", "Text") { Parent = "ManualButton" },
            new Obj("MediaNumber", "Text") { Parent = "ManualButton" },
            new Obj("ManualLink", "Text") { Parent = "ManualButton", Active = false },
            new Obj("PartsSearch.partPrefab", "result") { Parent = "PartsSearch", Active = false, ["CartManager"] = V.Ref("CartManager"), ["partSearhManager"] = V.Ref("PartsSearch") },
            new Obj("PartsSearch.subPartPrefab", "result") { Parent = "PartsSearch", Active = false, ["CartManager"] = V.Ref("CartManager"), ["partSearhManager"] = V.Ref("PartsSearch") },
            new Obj("PartRow") { Parent = "PartsSearch.partPrefab" },
            new Obj("PartName", "Text") { Parent = "PartRow" },
            new Obj("PartNumber", "Text") { Parent = "PartRow" },
            new Obj("SubPartName", "Text") { Parent = "PartsSearch.subPartPrefab" },
            new Obj("SubPartNumber", "Text") { Parent = "PartsSearch.subPartPrefab" },
            new Obj("SubPartComments", "Text") { Parent = "PartsSearch.subPartPrefab" },
            new Obj("SubPartQuantity", "InputField") { Parent = "PartsSearch.subPartPrefab" },
            new Obj("SubPartReference", "Text") { Parent = "PartsSearch.subPartPrefab" },
            new Obj("Serviceable") { Parent = "PartsSearch.subPartPrefab", Active = false },
            new Obj("UserPreferences", "UserPreferences") { ["Manager"] = V.Ref("Manager") },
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
            },
            new Obj("ConvertToDateTimeFormat", "InputField", "ConvertToDateTimeFormat"),
            new Obj("CartManager", "CartManager") { ["CartList"] = V.Shown },
            new Obj("CartManager.MSG") { Parent = "CartManager", Active = false },
            new Obj("CartMessage", "Text") { Parent = "CartManager.MSG" },
            new Obj("CartManager.CartNotifications") { Parent = "CartManager", Active = false },
            new Obj("CartBadge", "Text") { Parent = "CartManager.CartNotifications" },
            new Obj("ContactUs", "ContactUs"),
            new Obj("TelepathyLabManager", "TelepathyLabManager") { ["username"] = "dsn-user", ["pass"] = "dsn-pass" },
            new Obj("PVZPlayer", "PVZPlayer") { ["Zipper"] = V.Ref("Zipper") },
            new Obj("Zipper", "Zipper"),
            new Obj("RemoteTroubleshoot", "RemoteTroubleshoot") { ["document"] = V.Data("document") },
            new Obj("DeveloperMode", "DeveloperMode"),
            new Obj("ColorsPanel", "ColorsPanel"),
            new Obj("DropDownModule", "Dropdown", "DropDownModule"),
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
    }
}
