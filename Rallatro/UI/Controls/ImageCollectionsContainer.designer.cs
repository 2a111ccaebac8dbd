namespace Rallatro.UI.Controls
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using DevExpress.Utils;
    using System.Drawing;
    using Rallatro.Core;
    using Rallatro.Poll;

    public class ImageCollectionsContainer : UserControl
    {
        private static ImageCollectionsContainer Instance = new ImageCollectionsContainer();

        private ImageCollectionsContainer()
        {
            InitializeComponent();
        }

        public static Object SystemTypeImages { get { return Instance.systemTypeImageCollection; } }

        public static Object CommLinkTypeImages { get { return Instance.commLinkTypeImageCollection; } }

        public static ImageList ImportanceImages { get { return Instance.importanceImageList; } }

        public static Object StateImages { get { return Instance.stateImageCollection; } }

        public static Object CommunalServiceImages { get { return Instance.communalServiceImageCollection; } }

        public static Object NodeTypeImages { get { return Instance.nodeTypeImageCollection; } }

        public static Image GetImageForSystemType(Rallatro.Core.SystemType systemType)
        {
            int index = GetImageIndexForSystemType(systemType);
            if (index == -1) return null;
            return Instance.systemTypeImageCollection.Images[index];
        }

        public static int GetImageIndexForSystemType(Rallatro.Core.SystemType systemType)
        {
            switch (systemType)
            {
                case Rallatro.Core.SystemType.Ee:
                    return 0;

                case Rallatro.Core.SystemType.Gas:
                    return 1;

                case Rallatro.Core.SystemType.HeatConsumption:
                    return 2;

                case Rallatro.Core.SystemType.Water:
                    return 3;

                case Rallatro.Core.SystemType.HeatSupply:
                    return 4;

                case Rallatro.Core.SystemType.Comfort:
                    return 5;

                case Rallatro.Core.SystemType.None:
                    return -1;

                default:
                    throw new Exception("Значек для данной системы не задан.");
            }
        }

        public static int GetImageIndexForCommLinkType(Rallatro.Poll.CommunicationLink commLink)
        {
            switch (commLink)
            {
                case CommunicationLink.Ethernet:
                    return 0;

                case CommunicationLink.Modem:
                    return 1;

                case CommunicationLink.Local:
                    return 2;

                case CommunicationLink.GSM:
                    return 3;

                case CommunicationLink.GPRS:
                    return 4;

                default:
                    return -1;
            }
        }

        public static int GetImageIndexForImportance(Importance importance)
        {
            switch (importance)
            {
                case Importance.Low:
                    return 1;

                case Importance.Mid:
                    return 2;

                case Importance.High:
                    return 3;

                case Importance.VeryHigh:
                    return 4;

                case Importance.Normal:
                    return 0;

                default:
                    return -1;
            }
        }

        public static int GetImageIndexForState(Rallatro.Core.MeasurePointState state)
        {
            switch (state)
            {
                case MeasurePointState.Disabled:
                    return 0;

                case MeasurePointState.DataInDatabaseActual:
                    return 1;

                case MeasurePointState.DataInDatabaseNotActual:
                    return 2;

                case MeasurePointState.DataIsNotInDatabase:
                    return 3;

                default:
                    return -1;
            }
        }

        public static int GetImageIndexForNodeType(Rallatro.Core.NodeType nodeType)
        {
            switch (nodeType)
            {
                case NodeType.Object:
                    return 0;

                case NodeType.PoolInitiator:
                    return 1;

                default:
                    return -1;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageCollectionsContainer));
            this.systemTypeImageCollection = new DevExpress.Utils.ImageCollection();
            this.commLinkTypeImageCollection = new DevExpress.Utils.ImageCollection();
            this.stateImageCollection = new DevExpress.Utils.ImageCollection();
            this.communalServiceImageCollection = new DevExpress.Utils.ImageCollection();
            this.nodeTypeImageCollection = new DevExpress.Utils.ImageCollection();
            this.importanceImageList = new System.Windows.Forms.ImageList();
            ((System.ComponentModel.ISupportInitialize)(this.systemTypeImageCollection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.commLinkTypeImageCollection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.stateImageCollection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.communalServiceImageCollection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nodeTypeImageCollection)).BeginInit();
            this.SuspendLayout();
            // 
            // systemTypeImageCollection
            // 
            this.systemTypeImageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("systemTypeImageCollection.ImageStream")));
            this.systemTypeImageCollection.Images.SetKeyName(3, "cloud.png");
            this.systemTypeImageCollection.Images.SetKeyName(4, "gas.png");
            // 
            // commLinkTypeImageCollection
            // 
            this.commLinkTypeImageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("commLinkTypeImageCollection.ImageStream")));
            this.commLinkTypeImageCollection.Images.SetKeyName(3, "remotecontrol.png");
            this.commLinkTypeImageCollection.Images.SetKeyName(4, "environment_network.png");
            // 
            // stateImageCollection
            // 
            this.stateImageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("stateImageCollection.ImageStream")));
            this.stateImageCollection.Images.SetKeyName(0, "bullet_ball_glass_grey.png");
            this.stateImageCollection.Images.SetKeyName(1, "bullet_ball_glass_green.png");
            this.stateImageCollection.Images.SetKeyName(2, "bullet_ball_glass_yellow.png");
            this.stateImageCollection.Images.SetKeyName(3, "bullet_ball_glass_red.png");
            this.stateImageCollection.Images.SetKeyName(4, "state_valid.png");
            this.stateImageCollection.Images.SetKeyName(5, "state_warn.png");
            this.stateImageCollection.Images.SetKeyName(6, "state_error.png");
            // 
            // communalServiceImageCollection
            // 
            this.communalServiceImageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("communalServiceImageCollection.ImageStream")));
            this.communalServiceImageCollection.Images.SetKeyName(0, "drink_blue.png");
            this.communalServiceImageCollection.Images.SetKeyName(1, "drink_red.png");
            this.communalServiceImageCollection.Images.SetKeyName(2, "drink_yellow.png");
            this.communalServiceImageCollection.Images.SetKeyName(3, "lightbulb_on.png");
            this.communalServiceImageCollection.Images.SetKeyName(4, "potion_blue.png");
            this.communalServiceImageCollection.Images.SetKeyName(5, "thermometer.png");
            this.communalServiceImageCollection.Images.SetKeyName(6, "brush3.png");
            // 
            // nodeTypeImageCollection
            // 
            this.nodeTypeImageCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("nodeTypeImageCollection.ImageStream")));
            this.nodeTypeImageCollection.Images.SetKeyName(0, "AccountingObject16x16.png");
            this.nodeTypeImageCollection.Images.SetKeyName(1, "office-building.png");
            // 
            // importanceImageList
            // 
            this.importanceImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("importanceImageList.ImageStream")));
            this.importanceImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.importanceImageList.Images.SetKeyName(0, "0.png");
            this.importanceImageList.Images.SetKeyName(1, "1.png");
            this.importanceImageList.Images.SetKeyName(2, "2.png");
            this.importanceImageList.Images.SetKeyName(3, "about.png");
            this.importanceImageList.Images.SetKeyName(4, "4.png");
            // 
            // ImageCollectionsContainer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ImageCollectionsContainer";
            ((System.ComponentModel.ISupportInitialize)(this.systemTypeImageCollection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.commLinkTypeImageCollection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.stateImageCollection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.communalServiceImageCollection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nodeTypeImageCollection)).EndInit();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private ImageCollection systemTypeImageCollection;
        private ImageCollection commLinkTypeImageCollection;
        private ImageCollection stateImageCollection;
        private ImageCollection communalServiceImageCollection;
        private ImageCollection nodeTypeImageCollection;
        private ImageList importanceImageList;
    }
}
