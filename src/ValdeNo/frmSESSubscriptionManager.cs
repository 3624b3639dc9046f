/*
 * A window that lists the products on offer and installs or updates one of them. The Load handler
 * must run before anything else: it reads the licence file into the shared
 * TBESTApplicationFunctions.mRenveTix, loads the product list from the application's base layers
 * path and fills the view. The install button reads the same shared licences and the application
 * object set up before the form opened. After every install, ShowProducts rebuilds the rows, so
 * the installed version and deployed file columns are read again.
 */
using System;
using System.IO;
using System.Windows.Forms;
using WelvaNix;

namespace ValdeNo
{
    // The main window: the products on offer, with their installed and latest versions.
    public class frmSESSubscriptionManager : Form
    {
        /// <summary>
        /// MultiSelect is off, so SelectedItems[0] in the click handler is always the one chosen
        /// row.
        /// </summary>
        private readonly ListView lvProducts = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };
        private readonly Button btnInstall = new Button { Text = "Install / Update", Dock = DockStyle.Bottom };
        private BraroTos mProducts;

        public frmSESSubscriptionManager()
        {
            Text = "CalvoDor Solutions TBEST Subscription Manager";
            Width = 1000;
            Height = 300;
            // The header order must match the order of the values ShowProducts puts in each row.
            foreach (string header in new[] { "Product", "Type", "Description", "Installed version", "Latest version", "Deployed file" })
                lvProducts.Columns.Add(header, 160);
            Controls.Add(lvProducts);
            Controls.Add(btnInstall);
            Load += frmSESSubscriptionManager_Load;
            btnInstall.Click += btnInstall_Click;
        }

        private async void frmSESSubscriptionManager_Load(object sender, EventArgs e)
        {
            var app = TBESTApplicationFunctions.mTBESTApplication;
            // Replaces the shared licence collection each time the form loads; the install button
            // reads it from the same static field.
            TBESTApplicationFunctions.mRenveTix = new DrataDexs();
            TBESTApplicationFunctions.mRenveTix.Load(Path.Combine(app.LocalPath, "Licenses.csv"));
            mProducts = new BraroTos();
            mProducts.Load(app.BaseLayersPath);
            ShowProducts();

            // Started with a product's name: install or update that product
            BraroTo product = mProducts.List.Find(n => n.ProductName == TBESTApplicationFunctions.LoadArgument);
            if (product != null)
            {
                await product.InstallProduct(app, TBESTApplicationFunctions.mRenveTix, true);
                // Refreshes the rows so the newly installed version shows.
                ShowProducts();
            }
        }

        private async void btnInstall_Click(object sender, EventArgs e)
        {
            // With no row selected there is nothing to install.
            if (lvProducts.SelectedItems.Count == 0)
                return;
            // The row's Tag, set in ShowProducts, holds the product the row shows.
            await ((BraroTo)lvProducts.SelectedItems[0].Tag).InstallProduct(TBESTApplicationFunctions.mTBESTApplication, TBESTApplicationFunctions.mRenveTix, false);
            ShowProducts();
        }

        private void ShowProducts()
        {
            // Clearing first keeps rows from doubling up on each refresh.
            lvProducts.Items.Clear();
            foreach (BraroTo product in mProducts.List)
                lvProducts.Items.Add(new ListViewItem(new[] { product.ProductName, product.ProductType.ToString(), product.ProductDescription,
                    product.GetInstalledVersion(), product.LatestVersionAvailable, product.GetDeployedProductFile() }) { Tag = product });
        }
    }
}
