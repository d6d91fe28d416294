using System.Linq;

using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Ixviro.Core.Exceptions;

namespace Ixviro.Core
{
    /// <summary>
    /// Captures a snapshot of a web page and creates a thumbnail of it
    /// </summary>
    public class UrlSnapShotManager
    {               
        #region Properties

        /// <summary>
        /// Web url to create the screenshot for
        /// </summary>
        protected string url;
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// Options for the thumbnail image creation
        /// </summary>
        protected SnapShotOptions options;
        public SnapShotOptions Options
        {
            get { return options; }
        }

        /// <summary>
        /// Bitmap thumbnail 
        /// </summary>
        protected Bitmap pageThumbnail;
        public Bitmap ThumbnailImage
        {
            get { return pageThumbnail; }
        }

        #endregion Properties


        #region Construction

        /// <summary>
        /// Private constructor
        /// </summary>
        /// <param name="url"></param>
        /// <param name="options"></param>
        private UrlSnapShotManager(string url, SnapShotOptions options)
        {
            // Both arguments are checked here, before any thread or browser is created.
            if (string.IsNullOrEmpty(url)) throw new InvalidArgumentException("url", "cannot be null or empty");

            if (options == null) throw new InvalidArgumentException("options", "cannot be null");

            #region Assignements

            Url = url;
            this.options = options;

            #endregion Assignements
        }

        #endregion Construction

        #region Public methods

        /// <summary>
        /// Gets a snapshot of a web site as a thumbnail
        /// </summary>
        /// <param name="url">Url of the web page</param>
        /// <param name="options"></param>
        /// <returns></returns>
        public static Bitmap GetWebSiteThumbnail(string url, SnapShotOptions options)
        {
            // The constructor is private, so this is the only entry point. Each call builds a
            // fresh instance, and the thread started below writes its result to that instance's
            // field.
            UrlSnapShotManager ctrl = new UrlSnapShotManager(url, options);
            // delegate the control to the instance
            return ctrl.GenerateWebSiteThumbnailImage();
        }

        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// Grabs a snap shot of a web page as an image
        /// </summary>       
        protected Bitmap GenerateWebSiteThumbnailImage()
        {
            // WebBrowser is an ActiveX control and needs a single-threaded apartment, so the
            // capture runs on its own STA thread. Join blocks the caller until the page has loaded
            // and been drawn.
            Thread m_thread = new Thread(new ThreadStart(Go));
            m_thread.SetApartmentState(ApartmentState.STA);
            m_thread.Start();
            m_thread.Join();

            return pageThumbnail;
        }

        void Go()
        {
            using (WebBrowser wb = new WebBrowser())
            {
                // Scroll bars are turned off so they don't appear in the captured image or take up
                // client area.
                wb.ScrollBarsEnabled = false;
                wb.Navigate(url);

                // The handler is attached after Navigate but is still raised, because the
                // completion event can only fire while the loop below pumps messages on this
                // thread.
                wb.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(wb_DocumentCompleted);

                // wait for the Browser to finish
                while (wb.ReadyState != WebBrowserReadyState.Complete)
                    Application.DoEvents();
            }
        }
        
        /// <summary>
        /// Runs on the capture thread once the document has loaded. It sizes the control, draws it
        /// into pageThumbnail and, unless RealSize is chosen, replaces that bitmap with the resized
        /// thumbnail.
        /// </summary>
        void wb_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            int thumbWidth = 0;
            int thumbHeight = 0;
            float ratio = 1.0f;

            WebBrowser wb = (WebBrowser)sender;
            wb.ScrollBarsEnabled = false;

            // control client size (region of interest size)
            wb.ClientSize = new Size(options.RegionSize.Width, options.RegionSize.Height);

            // In whole-page mode the control grows to the document's scroll size, so every later
            // size is taken from the page. A zero width or height leaves the region size in place.
            if ((options.CaptureOption == UrlSnapShotManager.SnapShotOptions.CaptureOptions.AllWebPage))
            {
                // Document size
                if (wb.Document.Body.ScrollRectangle.Width * wb.Document.Body.ScrollRectangle.Height > 0)
                    wb.ClientSize = wb.Document.Body.ScrollRectangle.Size;
            }
            else
            {      
                // Scroll the web browser down and displayed the region of interest first
                wb.Document.Window.ScrollTo(options.RegionLocation);
            }

            SnapShotOptions.SizingOptions sizingOption = options.SizingOption;

            // calculation of the size of the thumbnail image
            switch (sizingOption)
            {
                // Stretch and Crop both produce a thumbnail exactly the requested size. They
                // differ only in how the capture is drawn into it.
                case UrlSnapShotManager.SnapShotOptions.SizingOptions.Stretch:
                case UrlSnapShotManager.SnapShotOptions.SizingOptions.Crop:
                    thumbWidth = options.ThumbnailSize.Width;
                    thumbHeight = options.ThumbnailSize.Height;
                    break;
                case UrlSnapShotManager.SnapShotOptions.SizingOptions.PreserveRatio:
                    // Integer division is avoided by the float cast. Example: a 1024x768 control
                    // gives ratio 1.333, so a 133x100 box becomes 133x99. A portrait page (ratio
                    // below 1) keeps the full height and narrows the width instead.
                    ratio = wb.Bounds.Width / (float)wb.Bounds.Height;
                    if (ratio < 1.0f)
                    {
                        thumbWidth = (int)(options.ThumbnailSize.Height * ratio);
                        thumbHeight = options.ThumbnailSize.Height;
                    }
                    else
                    {
                        thumbWidth = options.ThumbnailSize.Width;
                        thumbHeight = (int)(options.ThumbnailSize.Width / ratio);
                    }
                    break;
            }

            // The bitmap matches the control bounds, which are either the region size or the full
            // document size from the step above.
            pageThumbnail = new Bitmap(wb.Bounds.Width, wb.Bounds.Height);

            // first, bring your WebBrowser forward
            wb.BringToFront();
            // then, ask it to draw itself straight onto your bitmap
            wb.DrawToBitmap(pageThumbnail, wb.Bounds);

            // RealSize leaves the full-size capture as the result. thumbWidth and thumbHeight stay
            // 0 in that case, because the sizing switch has no RealSize branch.
            if (options.SizingOption == SnapShotOptions.SizingOptions.RealSize)
            {
                return;
            }
           
            // Creation of the thumbnail
            Bitmap bmp = new Bitmap(thumbWidth, thumbHeight);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // The background shows where the drawn image does not cover the thumbnail, for
                // example the uncovered right and bottom in Crop mode.
                g.Clear(options.BackgroundColor);

                // Resize the web page screenshot into the thumbnail
                switch (sizingOption)
                {
                    case UrlSnapShotManager.SnapShotOptions.SizingOptions.Stretch:
                        // Fill the thumbnail (may distord the web page screenshot)
                        g.DrawImage(pageThumbnail, new System.Drawing.Rectangle(0, 0, options.ThumbnailSize.Width, options.ThumbnailSize.Height));
                        break;
                    // The capture is drawn at its own size from the top-left corner. Anything
                    // beyond the thumbnail bounds is clipped, so only the top-left part of the
                    // page remains.
                    case UrlSnapShotManager.SnapShotOptions.SizingOptions.Crop:
                        // Not resized image cropped inside thumbnail
                        g.DrawImageUnscaledAndClipped(pageThumbnail, new System.Drawing.Rectangle(0, 0, wb.Bounds.Width, wb.Bounds.Height));
                        break;
                    // The thumbnail bitmap already has the proportional size, so the image fills
                    // it completely.
                    case UrlSnapShotManager.SnapShotOptions.SizingOptions.PreserveRatio:
                        // Preserve aspect ratio in resize
                        g.DrawImage(pageThumbnail, new System.Drawing.Rectangle(0, 0, thumbWidth, thumbHeight));
                        break;
                }
                // The full-size capture is disposed once it has been drawn into the thumbnail.
                // Only bmp is kept as the result.
                pageThumbnail.Dispose();
            }
            pageThumbnail = bmp;
        }

        #endregion Protected methods

        #region Inner classes
        /// <summary>
        /// Options to create a thumbnail
        /// </summary>
        public class SnapShotOptions
        {
            #region Properties

            /// <summary>
            /// Options for resizing the screenshot
            /// </summary>
            protected SizingOptions sizingOption = SizingOptions.PreserveRatio;
            /// <summary>
            /// Defaults to PreserveRatio.
            /// </summary>
            public SizingOptions SizingOption
            {
                get { return sizingOption; }
                set { sizingOption = value; }
            }

            /// <summary>
            /// Options for capturing the webpage
            /// </summary>
            protected CaptureOptions captureOption = CaptureOptions.AllWebPage;
            /// <summary>
            /// Defaults to AllWebPage. In that mode RegionLocation is ignored.
            /// </summary>
            public CaptureOptions CaptureOption
            {
                get { return captureOption; }
                set { captureOption = value; }
            }

            /// <summary>
            /// Background color to use when Cropping and Preserving Aspect Ratio
            /// </summary>
            protected Color backgroundColor = Color.White;
            public Color BackgroundColor
            {
                get { return backgroundColor; }
                set { backgroundColor = value; }
            }

            /// <summary>
            /// Size of the thumbnail
            /// </summary>
            protected Size thumbnailSize = new Size(133, 100);
            /// <summary>
            /// Defaults to 133x100. For PreserveRatio this is the bounding box the thumbnail must
            /// fit inside.
            /// </summary>
            public Size ThumbnailSize
            {
                get { return thumbnailSize; }
                set { thumbnailSize = value; }
            }

            /// <summary>
            /// Size of the web page region of interest
            /// </summary>
            protected Size regionSize = new Size(1024, 768);
            /// <summary>
            /// Defaults to 1024x768. It is the browser client size used in SelectedRegion mode and
            /// the starting size in AllWebPage mode.
            /// </summary>
            public Size RegionSize
            {
                get { return regionSize; }
                set { regionSize = value; }
            }

            /// <summary>
            /// Location of the web page region of interest
            /// </summary>
            protected Point regionLocation = new Point(0, 0);
            /// <summary>
            /// Used only in SelectedRegion mode. It is the point the page is scrolled to before
            /// capture.
            /// </summary>
            public Point RegionLocation
            {
                get { return regionLocation; }
                set { regionLocation = value; }
            }
            #endregion Properties

            #region Constructors

            /// <summary>
            /// Constructor
            /// </summary>
            public SnapShotOptions() { }

            public SnapShotOptions(int thumbWidth, int thumbHeight)
            {
                ThumbnailSize = new Size(thumbWidth, thumbHeight);
            }

            #endregion Constructors

            #region Inner types

            /// <summary>
            /// Thumbnail image sizing options
            /// </summary>
            public enum SizingOptions
            {
                Stretch,
                Crop,
                PreserveRatio,
                RealSize
            }

            /// <summary>
            /// Web page caputure options
            /// </summary>
            public enum CaptureOptions
            {
                SelectedRegion,
                AllWebPage
            }

            #endregion Inner types
        }
        #endregion Inner classes
    }
}
