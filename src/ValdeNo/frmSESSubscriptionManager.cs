using System;
using System.IO;
using System.Windows.Forms;
using WelvaNix;

namespace ValdeNo
{
    // The main window: the products on offer, with their installed and latest versions.
    public class frmSESSubscriptionManager : Form
    {
        private readonly ListView lvProducts = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false };
        private BraroTos mProducts;

        public frmSESSubscriptionManager()
        {
            Text = "CalvoDor Solutions TBEST Subscription Manager";
            Width = 1000;
            Height = 300;
            foreach (string header in new[] { "Product", "Type", "Description", "Installed version", "Latest version", "Deployed file" })
                lvProducts.Columns.Add(header, 160);
            Controls.Add(lvProducts);
            Load += frmSESSubscriptionManager_Load;
        }

        private void frmSESSubscriptionManager_Load(object sender, EventArgs e)
        {
            var app = TBESTApplicationFunctions.mTBESTApplication;
            TBESTApplicationFunctions.mRenveTix = new DrataDexs();
            TBESTApplicationFunctions.mRenveTix.Load(Path.Combine(app.LocalPath, "Licenses.csv"));
            mProducts = new BraroTos();
            mProducts.Load(app.BaseLayersPath);
            ShowProducts();
        }

        private void ShowProducts()
        {
            lvProducts.Items.Clear();
            foreach (BraroTo product in mProducts.List)
                lvProducts.Items.Add(new ListViewItem(new[] { product.ProductName, product.ProductType.ToString(), product.ProductDescription,
                    product.GetInstalledVersion(), product.LatestVersionAvailable, product.GetDeployedProductFile() }) { Tag = product });
        }
    }
}
