/*
 * Shows a popup that renames an existing barcode header or creates a new one, depending on the
 * mode string given to the constructor ("EDIT" or "NEW"). On OK it builds a header from the name
 * entry and the inspection toggle and saves it to the local database. When the team mode, team and
 * team data share settings are all on, it first sends the header to the server and saves locally
 * only if the reply code is "00"; an edit goes to the server only if the header already has a
 * positive server id. After a successful save it raises ClosedEditEvent or ClosedNewEvent, and
 * every OK or Cancel path ends by dismissing the popup.
 */
using System;
using BarcodeScanner.Data;
using BarcodeScanner.Models;
using BarcodeScanner.Models.Request;
using BarcodeScanner.Resources;
using BarcodeScanner.Models.Response;
using BarcodeScanner.Services;
using BarcodeScanner.Helpers;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditHeaderPage : Popup
    {
        /// <summary>
        /// Raised with the updated header after an edit is stored, and with the unchanged selected
        /// item when Cancel is pressed in EDIT mode.
        /// </summary>
        public Action<BarcodeHeaderModel> ClosedEditEvent;
        /// <summary>
        /// Raised with the new header, its ID set from the insert result, and on Cancel in NEW mode
        /// with _selectedItem, which stays null when the page was built with the mode-only
        /// constructor.
        /// </summary>
        public Action<BarcodeHeaderModel> ClosedNewEvent;

        /// <summary>
        /// Set only by the edit constructor; the edit path copies every field except the title and
        /// inspection flag from it.
        /// </summary>
        BarcodeHeaderModel _selectedItem;

        /// <summary>
        /// Compared against "EDIT" and "NEW"; any other value makes OK and Cancel only dismiss the
        /// popup.
        /// </summary>
        private string _mode = string.Empty;
        /// <summary>
        /// Its token is passed to both server calls in Okay_Clicked.
        /// </summary>
        readonly CancellationTokenSource _source = new CancellationTokenSource();
        /// <summary>
        /// Edit constructor: prefills the prompt and name entry from the item being renamed.
        /// </summary>
        public EditHeaderPage(BarcodeHeaderModel selectedItem, string mode)
        {
            InitializeComponent();

            lblMessage.Text = selectedItem.Title + " ?";
            txtNewName.Text = selectedItem.Title;
            _selectedItem = selectedItem;
            _mode = mode;
            scanMode.Text = mode;

            // The model stores the inspection flag as "Y" or "N"; any value other than "Y" shows
            // the toggle off.
            InspectionMode.IsToggled = selectedItem.IsInspection == "Y" ? true : false;
        }

        public EditHeaderPage(string mode)
        {
            InitializeComponent();
            _mode = mode;
            scanMode.Text = mode;


            // A new header starts with the app-wide inspection setting.
            InspectionMode.IsToggled = Settings.InspectionMode ? true : false;


        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            // Cancel hands back the original item, not a copy with the typed name, so nothing
            // typed is kept.
            if (_mode == "EDIT")
            {
                ClosedEditEvent?.Invoke(_selectedItem);
            }
            else if (_mode == "NEW")
            {
                ClosedNewEvent?.Invoke(_selectedItem);
            }


            // False is the popup's result on cancel; OK always dismisses with true, even when
            // nothing was saved.
            Dismiss(false);
        }



        async void Okay_Clicked(object sender, EventArgs e)
        {
            // Disabled while the awaits below run so a second tap cannot start a second save.
            btnOk.IsEnabled = false;
            txtNewName.IsEnabled = false;
            

            BarcodeHeaderModel header;
            int result;

            if (_mode == "EDIT")
            {
                // A new model is built instead of changing _selectedItem, so the caller's object
                // is left as it was if the server rejects the change; an empty IsUse becomes "Y".
                header = new BarcodeHeaderModel
                {
                    ID = _selectedItem.ID,
                    Title = txtNewName.Text,
                    HeaderDate = _selectedItem.HeaderDate,
                    ItemCount = _selectedItem.ItemCount,
                    CreateDate = _selectedItem.CreateDate,
                    IsInspection = InspectionMode.IsToggled ? "Y" : "N",
                    Team = _selectedItem.Team,
                    User = _selectedItem.User,
                    ServerHeaderID = _selectedItem.ServerHeaderID,
                    IsUse = string.IsNullOrEmpty(_selectedItem.IsUse) ? "Y" : _selectedItem.IsUse
                };

                // All three settings must be true for the header to go through the server.
                if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare)
                {

                    // Only headers that already exist on the server (positive id) are sent;
                    // local-only headers, such as ones created with id -1, are just updated
                    // locally.
                    if (header.ServerHeaderID > 0)
                    {
                        header.Team = _selectedItem.Team ?? "";
                        header.ServerHeaderID = _selectedItem.ServerHeaderID;


                        BarcodeHeaderSetReq req = new BarcodeHeaderSetReq
                        {
                            BarcodeHeader = header
                        };

                        BarcodeHeaderSetRes res = await AzureFunctionService.Instance.SetBarcodeHeader(req, _source.Token);
                        // "00" means the server accepted; the local row is updated only then, so
                        // the local and server copies change together.
                        if (res.Code == "00")
                        {
                            result = await (await BarcodeDatabase.Instance).UpdateAsync<BarcodeHeaderModel>(header);

                            ClosedEditEvent?.Invoke(header);
                        }
                        else
                        {
                            string msg = string.Empty;
                            // Codes 21 and 26 get their own translated text and any other code the
                            // general team warning, shown as "code,text", for example "26,"
                            // followed by the TeamMsg26 text.
                            if (res.Code == "21")
                            {


                                var transalate = new TranslateExtension() { Text = AppResources.TeamMsg21 };


                                msg = string.Format("{0},{1}",
                                    res.Code,
                                    transalate.Text);
                            }
                            else if (res.Code == "26")
                            {
                                var transalate = new TranslateExtension() { Text = AppResources.TeamMsg26 };


                                msg = string.Format("{0},{1}",
                                    res.Code,
                                    transalate.Text);
                            }
                            else
                            {
                                var transalate = new TranslateExtension() { Text = AppResources.TeamWarning };
                                msg = string.Format("{0},{1}",
                                     res.Code,
                                    transalate.Text);
                            }
                            // On failure no close event is raised and nothing is saved locally,
                            // but the popup is still dismissed below.
                            await Application.Current.MainPage.DisplayAlert("Warning", msg, "OK");
                        }

                    }
                    else
                    {
                        result = await (await BarcodeDatabase.Instance).UpdateAsync<BarcodeHeaderModel>(header);

                        ClosedEditEvent?.Invoke(header);
                    }
                }
                else
                {
                    result = await (await BarcodeDatabase.Instance).UpdateAsync<BarcodeHeaderModel>(header);

                    ClosedEditEvent?.Invoke(header);
                }



            }
            else if (_mode == "NEW")
            {
                // With an empty name nothing is saved and no event is raised, yet the popup still
                // dismisses with true.
                if (!string.IsNullOrEmpty(txtNewName.Text))
                {
                    var currentTime = DateTime.Now;



                    // ServerHeaderID -1 marks a header that the server has not yet stored.
                    header = new BarcodeHeaderModel
                    {
                        Title = txtNewName.Text,
                        HeaderDate = currentTime.ToString("yyyy-MM-dd"),
                        CreateDate = currentTime,
                        IsInspection = InspectionMode.IsToggled ? "Y" : "N",

                        Team = "",
                        User = "",
                        ServerHeaderID = -1,
                        IsUse = "Y",
                    };


                    // In team sharing the header carries the team and user names so the server can
                    // assign it to them.
                    if (Settings.IsTeamMode && Settings.IsTeam && Settings.IsTeamDataShare)
                    {
                        header.Team = Settings.Team ?? "";
                        header.User = Settings.TeamUserName ?? "";
                        header.ServerHeaderID = -1;
                        header.IsUse = "Y";
                        BarcodeHeaderSetReq req = new BarcodeHeaderSetReq
                        {
                            BarcodeHeader = header
                        };

                        BarcodeHeaderSetRes res = await AzureFunctionService.Instance.SetBarcodeHeader(req, _source.Token);




                        if (res.Code == "00")
                        {
                            // The id returned by the server is stored before the local insert, so
                            // the local row links to its server copy.
                            header.ServerHeaderID = res.Id;
                            result = await (await BarcodeDatabase.Instance).InsertAsync(header);
                            // A positive insert result is taken as the new local ID; otherwise the
                            // header is not reported to the caller.
                            if (result > 0)
                            {
                                header.ID = result;
                                ClosedNewEvent?.Invoke(header);
                            }


                        }
                        else
                        {
                            string msg = string.Empty;

                            if (res.Code == "21")
                            {


                                var transalate = new TranslateExtension() { Text = AppResources.TeamMsg21 };


                                msg = string.Format("{0},{1}",
                                    res.Code,
                                    transalate.Text);
                            }
                            else if (res.Code == "26")
                            {
                                var transalate = new TranslateExtension() { Text = AppResources.TeamMsg26 };


                                msg = string.Format("{0},{1}",
                                    res.Code,
                                    transalate.Text);
                            }
                            else
                            {
                                var transalate = new TranslateExtension() { Text = AppResources.TeamWarning };
                                msg = string.Format("{0},{1}",
                                     res.Code,
                                    transalate.Text);
                            }

                            await Application.Current.MainPage.DisplayAlert("Warning", msg, "OK");
                        }


                    }
                    else
                    {
                        // Without team sharing the header is inserted locally with ServerHeaderID
                        // -1 and empty team and user.
                        result = await (await BarcodeDatabase.Instance).InsertAsync<BarcodeHeaderModel>(header);
                        if (result > 0)
                        {
                            header.ID = result;
                            ClosedNewEvent?.Invoke(header);
                        }
                    }
                }




            }

            // Dismissed with true on every OK path, whether or not a save happened.
            Dismiss(true);

            // Re-enabled after dismissal so the controls are usable again if the same popup
            // instance is shown again.
            btnOk.IsEnabled = true;
            txtNewName.IsEnabled = true;
        }
    }
}
