// The host's part that the Unity scenes would be: each scene as a short list of objects, their components and the
// inspector values that matter. Whatever a list leaves out is wired by SceneBuilder as DESIGN.md says: a field of a
// project component type gets the scene's instance, any other engine field gets a new object "<Component>.<field>"
// under the component's object (GameObjects start inactive, widgets active).
//
// Values: plain strings, bools and numbers; V.Ref("name") = an object of the list, or "Component.field" = the object
// (or asset, such as a material) that field of a scene component holds (one shared by two scripts); V.Refs(...) for
// lists; V.Data("name") = TextAsset src/Assets/Data/<name>.*; V.Shown = the object made for the field starts active;
// V.Disabled = its widget starts not interactable; V.Options(...) = its Dropdown's options; V.Label("text") = its Text.
// "Image.color", "Renderer.enabled": a value of an engine component on the object.
// An object named "<Component>.<field>" in a list is what that field gets (a prefab or panel the list describes).
//
// Components not placed in any scene: ErrorsParser, CreatePDF, TelepathyLabItem, SQLCipherManager (Login.SQLiteManager)
// and XmlParser are made with `new` by the code; Error, result, TicketUI, DSNCategoryUI, ECMReportItem,
// ComparedECMReportsItem, UnguidedServiceServiceReportItem are rows of prefabs (field wiring makes them); MachineInfo
// holds statics only; RefreshTokeCookiesnModule is empty; dontDestroyTest keeps the Login's not-authorised message;
// RandIModule/RandIElement, Rotate and Drag are in the Remove & Install demo; Rotation sits on the models' parents.
// Obj.Content = what the code reaches under that object (GetChild, Find) is its active content, not templates;
// Obj.Label = the object's Text.
using System.Collections.Generic;
using System.Linq;
using Color = UnityEngine.Color;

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
            // the not-authorised message: Token shows it and reloads Login, over which its canvas (dontDestroyTest) stays
            new Obj("NotAuthorizedUserCanvas", "dontDestroyTest"),
            new Obj("Token.NotAuthorizedUserMsg", "Text") { Parent = "NotAuthorizedUserCanvas", Active = false, Label = "You are not authorized to use this application." },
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
                ["SystemParts.normalMaterial"] = V.Ref("UserPreferences.GeoMaterial"),
                ["MachinesManagerModule.UserPreferencesPage"] = V.Ref("UserPreferences"),
                ["MachinesManagerModule.UserPrefrenceManager"] = V.Ref("UserPreferences"),
                ["MachinesManagerModule.ErrorMSG"] = V.Shown,
                ["MachinesManagerModule.ErrorMSG2"] = V.Shown,
                ["MachinesUIModule.Pages"] = V.Refs("DownloadedPage", "JustAddedPage", "AvailablePage"),
                ["MachinesUIModule.yellowLine"] = V.Shown,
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
            // the download's failure pop-up: its message is child 0/0
            new Obj("ManualsDownloader.PopUpErrorMsg") { Active = false },
            new Obj("PopUpErrorPanel") { Parent = "ManualsDownloader.PopUpErrorMsg" },
            new Obj("PopUpErrorText", "Text") { Parent = "PopUpErrorPanel" },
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
                ["ErrorsManager.ProcedureBack"] = V.Ref("ErrorsManager.BackButton"), // the step's back button
                // the model's materials, which the preferences colour
                ["ErrorsManager.normalMaterial"] = V.Ref("UserPreferences.GeoMaterial"),
                ["ErrorsManager.materialToHighlight"] = V.Ref("UserPreferences.HighlightMaterial"),
                ["ErrorsManager.transparentMaterial"] = V.Ref("UserPreferences.TransparentMaterial"),
            },
            new Obj("ErrorsManager.errorLine", "Error") { Parent = "TroubleshootingManager", Active = false, Content = true },
            new Obj("ErrorsManager.errorLineActive", "Error") { Parent = "TroubleshootingManager", Active = false, Content = true },
            new Obj("ErrorsManager.SymptomLine", "Button") { Parent = "TroubleshootingManager", Active = false, Content = true },
            // the codes and symptoms lists: rows go under the list's first child, after its heading
            new Obj("ErrorsManager.ErrorsList") { Parent = "TroubleshootingManager" },
            new Obj("Codes") { Parent = "ErrorsManager.ErrorsList" },
            new Obj("Codes heading", "Text") { Parent = "Codes", Label = "Codes" },
            new Obj("ErrorsManager.SymptomsList") { Parent = "TroubleshootingManager", Active = false },
            new Obj("Symptoms") { Parent = "ErrorsManager.SymptomsList" },
            new Obj("Symptoms heading", "Text") { Parent = "Symptoms", Label = "Symptoms" },
            new Obj("ErrorsManager.BriefDescPanel") { Parent = "TroubleshootingManager", Active = false, Content = true },
            // the main bundle's warnings: a list whose first row is the template, and the opened warning
            new Obj("UIManager.WarningGrid") { Parent = "TroubleshootingManager", Active = false },
            new Obj("Warnings heading", "Text") { Parent = "UIManager.WarningGrid", Label = "Warnings" },
            new Obj("Warnings scroll") { Parent = "UIManager.WarningGrid" },
            new Obj("Warnings list") { Parent = "Warnings scroll" },
            new Obj("Warning row", "Button") { Parent = "Warnings list", Active = false },
            new Obj("Warning title", "Text") { Parent = "Warning row" },
            // a code's IEs list, the fuzzy matches of an active code and the ticket (feedback) screen of an unknown one
            new Obj("ErrorsManager.IEListPage") { Parent = "TroubleshootingManager", Active = false, Content = true },
            new Obj("ErrorsManager.FuzzySearchScreen") { Parent = "TroubleshootingManager", Active = false },
            new Obj("ErrorsManager.FuzzyItemsList") { Parent = "ErrorsManager.FuzzySearchScreen" },
            new Obj("ErrorsManager.TicketsSystem") { Parent = "TroubleshootingManager", Active = false, Content = true },
            // the guided procedure: the step (its text, values and parts) and the result (OK / Not OK and their buttons)
            new Obj("ErrorsManager.procedureSubPrefab") { Parent = "TroubleshootingManager" },
            new Obj("Steps Panel") { Parent = "ErrorsManager.procedureSubPrefab", Content = true },
            new Obj("Result Panel") { Parent = "ErrorsManager.procedureSubPrefab", Content = true },
            new Obj("CDS Results Panel") { Parent = "ErrorsManager.procedureSubPrefab", Active = false, Content = true },
            new Obj("CDS Steps Panel") { Parent = "ErrorsManager.procedureSubPrefab", Active = false, Content = true },
            // the step's value (info steps): child 1 is its text
            new Obj("ErrorsManager.valuesBox") { Active = false },
            new Obj("ValuesIcon", "Image") { Parent = "ErrorsManager.valuesBox" },
            new Obj("ValuesText", "Text") { Parent = "ErrorsManager.valuesBox" },
            new Obj("LoadingCanvas"),
            // the machine page's lists of schematic PDFs and wire-tracing files: rows are copied from the list's first child
            new Obj("SchematicsPanel") { Active = false },
            new Obj("Content") { Parent = "SchematicsPanel" },
            new Obj("WireTracingPanel") { Active = false },
            new Obj("Content") { Parent = "WireTracingPanel" },
            new Obj("ModelManager", "ModelsManager"),
            // the loaded models' parents: dragging one turns the model (Rotation)
            new Obj("ModelsManager.TroubleshootingModel", "Rotation") { Parent = "ModelManager" },
            new Obj("ModelsManager.PartSearchModel", "Rotation") { Parent = "ModelManager" },
            new Obj("TroubleshootingCamera", "Camera", "Zoom"),
            new Obj("PartsSearchCamera", "Camera", "Zoom"),
            new Obj("PartsSearchManager", "PartSearch3D")
            {
                ["partsPage"] = V.Ref("PartsSearch"),
                ["NormalCamera"] = V.Ref("PartsSearchCamera"),
                ["Manager"] = V.Ref("Manager"),
                ["textField"] = V.Ref("PartsSearch.searchKeyword"), // the text of the parts page's search field
                ["normalMaterial"] = V.Ref("UserPreferences.GeoMaterial"),
                ["highlightedMaterial"] = V.Ref("UserPreferences.HighlightMaterial"),
                ["transparentMaterial"] = V.Ref("UserPreferences.TransparentMaterial"),
            },
            new Obj("PartSearch3D.field", "InputField") { Parent = "PartsSearchManager" },
            new Obj("PartSearch3DText", "Text") { Parent = "PartSearch3D.field" }, // the field's text (SimulateSearch's keyword)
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
            new Obj("PartsSearchField", "InputField") { Parent = "PartsSearch" },
            new Obj("PartsSearch.searchKeyword", "Text") { Parent = "PartsSearchField" },
            new Obj("UserPreferences", "UserPreferences")
            {
                ["Manager"] = V.Ref("Manager"),
                ["languagesList"] = V.Options("English", "العربية", "Español", "Bahasa Indonesia", "中文", "Français", "Русский", "Português", "日本語", "Italiano", "Deutsch"),
                ["PreferencesSNList"] = V.Shown,
            },
            new Obj("PreferencesPanel") { Parent = "UserPreferences", Content = true },
            new Obj("UserPreferences.GeoColorList") { Parent = "UserPreferences" },
            Swatches("UserPreferences.GeoColorList"),
            new Obj("UserPreferences.HighlightColorList") { Parent = "UserPreferences" },
            Swatches("UserPreferences.HighlightColorList"),
            new Obj("HTMLViewer", "HTMLViewer") { ["webview"] = V.Shown },
            // the viewer's background, shown while a page is open, and its header: child 0 is the page's title
            new Obj("HTMLViewer.HtmlBackground") { Active = false },
            new Obj("HTMLViewer.Header", "Image") { Parent = "HTMLViewer.HtmlBackground" },
            new Obj("HTMLViewer title", "Text") { Parent = "HTMLViewer.Header" },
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
            // the solved procedure's parts (rows copied from the first child, each with its toggle) and the free-text part row
            new Obj("ProcedureFeedBack.FilteredPartsForServiceReports") { Parent = "ProcedureFeedBack" },
            new Obj("Part row") { Parent = "ProcedureFeedBack.FilteredPartsForServiceReports", Active = false },
            new Obj("Part toggle", "Toggle") { Parent = "Part row" },
            new Obj("Checkmark", "Image") { Parent = "Part toggle" },
            new Obj("Part name", "Text") { Parent = "Part toggle" },
            new Obj("ProcedureFeedBack.PartTextField") { Parent = "ProcedureFeedBack", Active = false },
            new Obj("Part text toggle", "Toggle") { Parent = "ProcedureFeedBack.PartTextField" },
            new Obj("Part text", "InputField") { Parent = "ProcedureFeedBack.PartTextField" },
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
            new Obj("SidePanelManager", "SidePanelManager") { ["SidePanel"] = V.Shown }, // it slides in and out, always shown
            new Obj("ECMReportsManager", "ECMReportsManager")
            {
                ["Key"] = ApiKey,
                ["ReportUIItem"] = V.Ref("ReportUIItem"),
                ["ComparedECMReportsUIItem"] = V.Ref("ComparedECMReportsUIItem"),
                ["UploadButton"] = V.Disabled,
                ["CompareLocallyButton"] = V.Disabled,
                ["CompareButton"] = V.Disabled,
                ["FilterButton"] = V.Disabled,
            },
            // the two lists hold their row template as child 0, which the code keeps when it refreshes them
            new Obj("ECMReportsManager.ReportsListUI") { Parent = "ECMReportsManager" },
            new Obj("ReportUIItem", "ECMReportItem") { Parent = "ECMReportsManager.ReportsListUI", Active = false },
            new Obj("ECMReportsManager.ComparedReportsListUI") { Parent = "ECMReportsManager" },
            new Obj("ComparedECMReportsUIItem", "ComparedECMReportsItem") { Parent = "ECMReportsManager.ComparedReportsListUI", Active = false },
            new Obj("ECMReportsManager.SaveComparedReportsButton", "Button") { Parent = "ECMReportsManager", Active = false },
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
            new Obj("CartManager", "CartManager") { ["CartList"] = V.Shown },
            new Obj("CartManager.MSG") { Parent = "CartManager", Active = false },
            new Obj("CartMessage", "Text") { Parent = "CartManager.MSG" },
            new Obj("CartManager.CartNotifications") { Parent = "CartManager", Active = false },
            new Obj("CartBadge", "Text") { Parent = "CartManager.CartNotifications" },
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
            new Obj("ColorsPanel", "ColorsPanel")
            {
                ["geomatryColors"] = V.Ref("UserPreferences.GeoMaterial"),
                ["highlightColor"] = V.Ref("UserPreferences.HighlightMaterial"),
                ["transparetColor"] = V.Ref("UserPreferences.TransparentMaterial"),
            },
            new Obj("ColorsPanel.GeoColorList") { Parent = "ColorsPanel" },
            Swatches("ColorsPanel.GeoColorList"),
            new Obj("ColorsPanel.HighlightColorList") { Parent = "ColorsPanel" },
            Swatches("ColorsPanel.HighlightColorList"),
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

        // the Remove & Install demo (UIManager.PlayScene loads it): a model that plays its animation (the animation's
        // events call RandIElement.changeColor at each step), its AR copy, the parts each step highlights, an options bar
        public static readonly Scene RemoveAndInstall = new Scene("RemoveAndInstall")
        {
            new Obj("RandIModule", "RandIModule")
            {
                ["animationName"] = "Remove and Install",
                ["partToHighlight"] = V.Refs("Starter", "Alternator"),
                ["partToHighlight2"] = V.Refs("AR Starter", "AR Alternator"),
            },
            new Obj("RandIModule.Normalmodel", "Animation", "Rotate", "Drag", "RandIElement") { Parent = "RandIModule", ["Rotate.horizental"] = true, ["manager"] = V.Ref("RandIModule") },
            new Obj("Starter") { Parent = "RandIModule.Normalmodel" },
            new Obj("Alternator") { Parent = "RandIModule.Normalmodel" },
            // the AR model's renderer is off until its image target is tracked, so the demo plays the normal model
            new Obj("RandIModule.ARModel", "Animation", "Renderer") { Parent = "RandIModule", ["Renderer.enabled"] = false },
            new Obj("AR Starter") { Parent = "RandIModule.ARModel" },
            new Obj("AR Alternator") { Parent = "RandIModule.ARModel" },
            new Obj("OptionsBar", "Animation"),
            new Obj("Main Camera", "Camera"),
        };

        public static readonly List<Scene> All = new List<Scene> { Policy, Login, Main, Loading, RemoveAndInstall };

        /// <summary>Rows of the torque calculator, beside its Controller: each holds the label Text that its button hands to CheckTheInputs.</summary>
        static Obj[] TorqueRows(params string[] labels)
        {
            return labels.SelectMany(l => new[] { new Obj("Torque row " + l) { Parent = "Calculator" }, new Obj(l, "Text") { Parent = "Torque row " + l, Label = l } }).ToArray();
        }

        /// <summary>A colour list's swatches, the colour id being the child index (the geometry's default 0, the highlight's 2).</summary>
        static Obj[] Swatches(string list)
        {
            var colours = new[] { ("Yellow", Color.yellow), ("Grey", Color.gray), ("Red", Color.red), ("Blue", Color.blue) };
            return colours.Select(c => new Obj(c.Item1, "Image") { Parent = list, ["Image.color"] = c.Item2 }).ToArray();
        }

        public static void Add(this Scene scene, Obj[] objects) { foreach (var o in objects) scene.Add(o); }
    }
}
