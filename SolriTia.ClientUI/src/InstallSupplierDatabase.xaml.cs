/*
 * Shows a supplier's licence agreement and records whether the user accepts it. The constructor
 * stores the supplier GUID and sets the window icon. When the window loads, Window_Loaded looks
 * the supplier up, fills in the logo, name and description, and downloads the licence as RTF into
 * the rich text box. The two buttons set UserAgreed and close the window, so callers read
 * UserAgreed after the dialog has closed. Most failure paths show a message box and close the
 * window, and UserAgreed then stays false.
 */
using ElreRia;
using DaldeVo;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ProdLib_Common;

namespace SolriTia.ClientUI
{
    /// <summary>
    /// Interaction logic for InstallSupplierDatabase.xaml
    /// </summary>
    public partial class InstallSupplierDatabase : System.Windows.Window
    {
        /// <summary>
        /// Only Button_IAgree_Click sets this to true. Closing the window any other way, including
        /// through the error paths in Window_Loaded, leaves it false.
        /// </summary>
        public Boolean UserAgreed = false;

        /// <summary>
        /// The GUID is stored before the window loads because Window_Loaded uses SupplierGUID both
        /// to find the supplier record and to build the licence request.
        /// </summary>
        public InstallSupplierDatabase(string supplierGUID)
        {
            InitializeComponent();

            this.SupplierGUID = supplierGUID;

            SetPictures();
        }

        private void SetPictures()
        {
            this.Icon = UIHelpers.ImageSourceFromFile(System.IO.Path.Combine(UIHelpers.GenericPicturesDirectory, "logo.ico"));            
        }

        public string SupplierGUID { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string path = Helpers.GetSolriTiaDatasetPath();

            // The dataset is created even when the file is missing, but it is only read and
            // queried inside the branch below.
            SolriTiaDataset ds = new SolriTiaDataset();

            if (File.Exists(path))
            {
                // The supplier is first looked up in the main dataset. If it is not found there,
                // the custom installed-suppliers dataset is checked instead.
                ds.SafeReadXml(path, ReadXmlExtension.Mode.InferSchema);

                var supplier = from record in ds.Suppliers.Cast<SolriTiaDataset.SuppliersRow>()
                               where record.GUID == this.SupplierGUID
                               select record;

                // If several records share the GUID, only the first one is used for the logo, name
                // and licence request.
                if (supplier.Count() > 0)
                {
                    var supFirst = supplier.First();
                    ImageSource logo = UIHelpers.ImageToImageSource(Helpers.GetSupplierSmallLogoImage(supFirst.GUID));
                    this.Image_SupplierLogo.Source = logo;

                    this.TextBlock_Supplier.Text = supFirst.Name;
                    // Description is optional in the typed row. Reading a null typed column
                    // without this check would throw.
                    if (!supFirst.IsDescriptionNull())
                    {
                        this.TextBlock_Description.Text = supFirst.Description;
                    }

                    // This flag only decides whether the working-folder parameter is added to the
                    // licence request further down.
                    Boolean isWorkingFolder = false;                    
                    int iWorkingfolder;
                    // The current-user registry value takes precedence. The local-machine value is
                    // consulted only when the first value is absent, which is signalled by -1.
                    // Only the value 1 enables the working folder.
                    iWorkingfolder = (int)RegistryHelpers.ReadRegistryValue("hkey_current_user\\SOFTWARE\\SolriTia\\SolriTia","download_workingfolder", -1);

                    // For example, if there is no current-user value, -1 comes back and the
                    // local-machine value is read. If that is also absent, the result stays -1 and
                    // the working folder stays off.
                    if (iWorkingfolder == -1)
                        iWorkingfolder = (int)RegistryHelpers.ReadRegistryValue("hkey_local_machine\\SOFTWARE\\SolriTia\\SolriTia", "download_workingfolder", -1);

                    if (iWorkingfolder == 1)
                        isWorkingFolder = true;

                    string trueaddress = Helpers.GetWebAddress(ElreRia.Helpers.WebMethods.SolriTia);

                    // An empty web address means no server is reachable, so the dialog closes
                    // before any request is made.
                    if (trueaddress == "")
                    {
                        System.Windows.MessageBox.Show("Could not connect to SolriTia web server. Check your connection", "No connection", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                        this.Close();
                        return;
                    }
                    
                    // The licence file is requested by supplier GUID and by the supplier's licence
                    // file GUID.
                    string webaddress = trueaddress + 
                        "?supplierguid=" + SupplierGUID + "&fileguid=" +  supFirst.EULAFileGUID;

                    // When the flag is off, the parameter is left out of the query string entirely
                    // rather than sent as false.
                    if (isWorkingFolder)
                        webaddress += "&useworkingfolder=true";

                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(webaddress);
                    // The timeout is in milliseconds, so 50000 is 50 seconds.
                    request.Timeout = 50000;
                                        

                    try
                    {
                        // A timeout or a failed connection throws here and is handled by the outer
                        // catch, which logs the message and closes the window.
                        WebResponse response = request.GetResponse();


                        if (response != null)
                        {
                            Stream s = response.GetResponseStream();

                            // Selecting all before loading makes the downloaded licence replace
                            // the whole document.
                            this.RichTextBox_EULA.SelectAll();
                            try
                            {
                                // The stream is parsed as RTF. If it cannot be loaded in that
                                // format, the inner catch reports the failure and closes the
                                // window.
                                this.RichTextBox_EULA.Selection.Load(s, DataFormats.Rtf);
                            }

                            catch 
                            {
                                System.Windows.MessageBox.Show("Could not download the EULA file. Cannot continue.");
                                response.Close();
                                this.Close();
                            }                                                       
                            response.Close();
                                                        
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Oops! Could not connect to SolriTia server. Please try again later");
                            this.Close();
                        }
                    }
                    catch (Exception e1)
                    {
                        System.Windows.MessageBox.Show("Oops! Could not connect to SolriTia server. Please try again later");
                        CommonHelpers.WriteLogLine(e1.Message,true);
                        this.Close();
                    }
                }
                else
                {
                    string path2 = Helpers.GetCustomInstalledSuppliersDatasetPath(true);
                    InstalledSuppliersDataset installedSuppliersDataset = new InstalledSuppliersDataset();
                                                            
                    if (File.Exists(path2))
                    {
                        installedSuppliersDataset.SafeReadXml(path2, ReadXmlExtension.Mode.InferTypedSchema);

                        // Rows with a null SupplierGUID are skipped before the comparison, so
                        // Equals is never called on a null. Equals matches the GUID exactly and is
                        // case-sensitive.
                        InstalledSuppliersDataset.InstalledSuppliersRow instdataset = installedSuppliersDataset.InstalledSuppliers.Where(x => !x.IsSupplierGUIDNull() && x.SupplierGUID.Equals(SupplierGUID)).FirstOrDefault();

                        // If no row matches, nothing is filled in and the window stays open with
                        // an empty logo, name and licence.
                        if (instdataset != null)
                        {

                            // Custom suppliers have no logo of their own, so a built-in logo and
                            // the GUID are shown instead. No licence is downloaded for them.
                            ImageSource logo = UIHelpers.ImageToImageSource(CommonHelpers.Base64StringToImage(Helpers.MylibLogoAsString()));
                            this.Image_SupplierLogo.Source = logo;
                            this.TextBlock_Supplier.Text = instdataset.SupplierGUID;
                        }
                        
                    }
                    else
                    {
                        // A missing custom dataset file ends loading here. This is separate from
                        // the case where the file exists but has no matching row.
                        System.Windows.MessageBox.Show("CustomInstalledSupplierDatabase not found!");
                        this.Close();
                        return;
                    }
                }
            }
            else
            {
                System.Windows.MessageBox.Show("Oops! There's something wrong. SolriTia database was not found!");
                this.Close();
            }            
        }

        /// <summary>
        /// Both buttons close the window. The only difference between them is the value they leave
        /// in UserAgreed for the caller.
        /// </summary>
        private void Button_IDoNotAgree_Click(object sender, RoutedEventArgs e)
        {
            this.UserAgreed = false;
            this.Close();
        }
        private void Button_IAgree_Click(object sender, RoutedEventArgs e)
        {
            this.UserAgreed = true;
            this.Close();
        }
    }
}
