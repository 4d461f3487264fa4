using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace AdvancedControl
{
    /// <summary>
    /// Draws its whole face in Paint from ImageUp, or from a face it generates itself. Separate
    /// faces cover hover, press, checked and disabled, and it can optionally clip the control to
    /// the image's shape.
    /// </summary>
    [DefaultEvent("Click")]
    public class CSimpleButton : Panel
    {
        
        public CSimpleButton()
        {
        // With UserPaint and AllPaintingInWmPaint, every pixel comes from the Paint handler.
        // DoubleBuffer keeps the frequent Refresh calls on hover and press from flickering.
        SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            this.SuspendLayout();
            // GenerateImage clears its bitmap with BackColor, so a generated face starts
            // transparent unless BackColor is changed.
            this.BackColor=Color.Transparent;
            // A generated face takes the control's size when it is created, so this 50x50 applies
            // unless Size is set before the first paint.
            this.Size=new Size(50,50);
            this.Paint+=new PaintEventHandler(ControlSimpleButton_Paint);
            this.MouseDown+=new MouseEventHandler(ControlSimpleButton_MouseDown);
	    this.MouseEnter+=new EventHandler(ControlSimpleButton_MouseEnter);	
            this.MouseLeave+=new EventHandler(ControlSimpleButton_MouseLeave);
            this.MouseUp+=new MouseEventHandler(ControlSimpleButton_MouseUp);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// When true, the pressed face is rebuilt from the current image on every paint and
        /// replaces any ImageDown assigned from outside.
        /// </summary>
        private bool _AutoImageDown=true;
        public bool AutoImageDown
        {
            get{return _AutoImageDown;}
            set{_AutoImageDown=value;}
        }

        /// <summary>
        /// When true, the hover face is rebuilt from the current image on every paint and replaces
        /// any ImageOver assigned from outside.
        /// </summary>
        private bool _AutoImageOver=true;
        public bool AutoImageOver
        {
            get{return _AutoImageOver;}
            set{_AutoImageOver=value;}
        }

        private string _Text="";
        [Browsable(true)]
        public override string Text
        {
            get{return _Text;}
            set
            {
                _Text=value;
                this.Refresh();
            }
        }

        private DialogResult _DialogResult=DialogResult.None;
        [Browsable(true)]
        public DialogResult DialogResult
        {
            get{return _DialogResult;}
            set{_DialogResult=value;}
        }

        private ContentAlignment _TextAlign = ContentAlignment.MiddleCenter;
        [Browsable(true)]
        public ContentAlignment TextAlign
        {
            get{return _TextAlign;}
            set
            {
                _TextAlign=value;
                this.Refresh();
            }
        }

        private ContentAlignment _ImageAlign = ContentAlignment.MiddleCenter;
        [Browsable(true)]
        public ContentAlignment ImageAlign
        {
            get{return _ImageAlign;}
            set
            {
                _ImageAlign=value;
                this.Refresh();
            }
        }

        private Bitmap _ImageDown=null;
        public Bitmap ImageDown
        {
            get{return _ImageDown;}
            set
            {
                _ImageDown=value;
                this.Refresh();
            }
        }

        private Bitmap _ImageUp=null;
        public Bitmap ImageUp
        {
            get{return _ImageUp;}
            set
            {
                _ImageUp=value;
                this.Refresh();
            }
        }

        private Bitmap _ImageOver=null;
        public Bitmap ImageOver
        {
            get{return _ImageOver;}
            set
            {
                _ImageOver=value;
                this.Refresh();
            }
        }

        private Bitmap _ImageEnable = null;
        public Bitmap ImageEnable
	    {
		    get { return _ImageEnable;}
            set
            {
                _ImageEnable=value;
                this.Refresh();
            }
	    }

        /// <summary>
        /// Only GenerateImage reads this, and only while ImageUp is null. Setting it does not
        /// repaint and does not alter a face that already exists.
        /// </summary>
        private Color _RoundedRectangleColor=Color.Transparent;
        public Color RoundedRectangleColor
        {
            get{return _RoundedRectangleColor;}
            set
            {
                _RoundedRectangleColor=value;
            }
        }

        private bool _Checked=false;
        public bool Checked
        {
            get{return _Checked;}
            set
            {
                _Checked =value;
                this.Refresh();
            }
        }

        private bool _Transparent=false;
        public bool Transparent
        {
            get{return _Transparent;}
            set
            {
                _Transparent=value;
                this.Refresh();
            }
        }

        private Bitmap _ImageChecked=null;
        public Bitmap ImageChecked
        {
            get{return _ImageChecked;}
            set
            {
                _ImageChecked=value;
                this.Refresh();
            }
        }



        private void ControlSimpleButton_MouseDown(object sender, MouseEventArgs e)
        {
            IsDown=true;
            this.Refresh();
        }

        private void ControlSimpleButton_MouseUp(object sender, MouseEventArgs e)
        {
            IsDown=false;
            this.Refresh();
        }

        private void ControlSimpleButton_Paint(object sender, PaintEventArgs e)
        {
            // The generated face is stored in ImageUp and reused. Later changes to size, text,
            // colour or border are not reflected until ImageUp is set back to null.
            if(ImageUp==null)
            {
                ImageUp=GenerateImage();
            }

            // Precedence is disabled image, then checked image, then ImageUp. A state whose image
            // is null falls back to the next one.
            Bitmap  image=ImageUp;
            if(Checked&&ImageChecked!=null)image=ImageChecked;
	        if (!this.Enabled && ImageEnable!=null) image = ImageEnable;

            int left=0;
            int top=0;
            // Offsets place the image inside the control, with 5px margins in some cases. Each
            // half is divided separately as an integer. For example, width 51 with image 31 gives
            // 25 - 15 = 10.
            switch(ImageAlign)
            {
                case ContentAlignment.TopLeft:
                    left=0;
                    top=5;
                    break;
                case ContentAlignment.TopCenter:
                    left=this.Width/2-image.Width/2;
                    top=5;
                    break;
                case ContentAlignment.TopRight:
                    left=this.Width-image.Width-5;
                    top=5;
                    break;
                case ContentAlignment.MiddleLeft:
                    left=5;
                    top=this.Height/2-image.Height/2;
                    break;
                case ContentAlignment.MiddleCenter:
                    left=this.Width/2-image.Width/2;
                    top=this.Height/2-image.Height/2;
                    break;
                case ContentAlignment.MiddleRight:
                    left=this.Width-image.Width;
                    top=this.Height/2-image.Height/2;
                    break;
                case ContentAlignment.BottomLeft:
                    left=5;
                    top=this.Height-image.Height-5;
                    break;
                case ContentAlignment.BottomCenter:
                    left=this.Width/2-image.Width/2;
                    top=this.Height-image.Height-5;
                    break;
                case ContentAlignment.BottomRight:
                    left=this.Width-image.Width;
                    top=this.Height-image.Height-5;
                    break;
            }

            // Pressed wins over hover, so the hover face shows only while the button is not held
            // down. If the derived face is null, the base image is drawn instead.
            if(IsOver&&!IsDown)
            {
                if(AutoImageOver)_ImageOver=GetImageOver(image);
                if(ImageOver!=null)e.Graphics.DrawImage(ImageOver,left,top);
                else e.Graphics.DrawImage(image,left,top);
            }
            else if(IsDown)
            {
                if(AutoImageDown)_ImageDown=GetImageDown(image);
                if(ImageDown!=null)e.Graphics.DrawImage(ImageDown,left,top);
                else e.Graphics.DrawImage(image,left,top);
            }
            else
            {
                e.Graphics.DrawImage(image,left,top);
            }

            // The region is rebuilt on every paint from the current image. Its path uses image
            // pixel coordinates starting at 0,0.
            if (Transparent)
            {
                  GraphicsPath path = CalculateControlGraphicsPath(image);
                this.Region = new Region(path);
            }

            // Text is drawn over whatever image was painted. The two-character sequence "/n" in
            // Text becomes a line break.
            if (Text.Length != 0)
            {
                string text = Text.Replace("/n", Environment.NewLine);
                SizeF sizef = e.Graphics.MeasureString(text, Font);
                left = 0;
                top = 0;
                switch (TextAlign)
                {
                    case ContentAlignment.TopLeft:
                        left = 3;
                        top = 3;
                        break;
                    case ContentAlignment.TopCenter:
                        // The cast binds before the division. A 50px control with text measuring
                        // 20.6px wide gives 25 - 20/2 = 15.
                        left = this.Width / 2 - (int)sizef.Width / 2;
                        top = 3;
                        break;
                    case ContentAlignment.TopRight:
                        left = this.Width - 3 - (int)sizef.Width;
                        top = 3;
                        break;
                    case ContentAlignment.MiddleLeft:
                        left = 3;
                        top = this.Height / 2 - (int)sizef.Height / 2;
                        break;
                    case ContentAlignment.MiddleCenter:
                        left = this.Width / 2 - (int)sizef.Width / 2;
                        top = this.Height / 2 - (int)sizef.Height / 2;
                        break;
                    case ContentAlignment.MiddleRight:
                        left = this.Width - 3 - (int)sizef.Width;
                        top = this.Height / 2 - (int)sizef.Height / 2;
                        break;
                    case ContentAlignment.BottomLeft:
                        left = 3;
                        top = this.Height - 3 - (int)sizef.Height;
                        break;
                    case ContentAlignment.BottomCenter:
                        left = this.Width / 2 - (int)sizef.Width / 2;
                        top = this.Height - 3 - (int)sizef.Height;
                        break;
                    case ContentAlignment.BottomRight:
                        left = this.Width - 3 - (int)sizef.Width;
                        top = this.Height - 3 - (int)sizef.Height;
                        break;
                }
                e.Graphics.DrawString(text, Font, new SolidBrush(ForeColor), left, top);
            }
        }

        /// <summary>
        /// Treats the colour of pixel (0,0) as background. Each row's runs of other colours become
        /// one-pixel-high rectangles. For example, pixels 2 to 5 of row 3 give Rectangle(2,3,4,1).
        /// An image of a single colour yields an empty path. This runs one GetPixel per pixel on
        /// every paint while Transparent is set.
        /// </summary>
        private GraphicsPath CalculateControlGraphicsPath(Bitmap bitmap)
        {
            GraphicsPath path = new GraphicsPath();
            Color color = bitmap.GetPixel(0, 0);

            int iEndX = 0;
            for (int i = 0; i < bitmap.Height; i++)
                for (int j = 0; j < bitmap.Width; j++)
                {
                    if (bitmap.GetPixel(j, i) != color)
                    {
                        iEndX = j;

                        int k = j;
                        for (k = iEndX; k < bitmap.Width; k++)
                            if (bitmap.GetPixel(k, i) == color)
                                break;

                        path.AddRectangle(new Rectangle(iEndX, i, k - iEndX, 1));
                        // After this, j++ steps past pixel k. That pixel either matched the
                        // background or lay beyond the row.
                        j = k;
                    }
                }

            return path;
        }

        /// <summary>
        /// Builds the default face at the control's current size, with an optional border and the
        /// text.
        /// </summary>
        private Bitmap GenerateImage()
        {
            Bitmap  image=new Bitmap(this.Width,this.Height);
            // At 96 DPI, DrawImage at a point draws the bitmap at its pixel size on a 96 DPI
            // display.
            image.SetResolution(96,96);
            Graphics g=Graphics.FromImage(image);
            g.TextRenderingHint=System.Drawing.Text.TextRenderingHint.AntiAlias;
            g.Clear(BackColor);
            if(RoundedRectangleColor!=Color.Transparent)
            {
                Pen pen=new Pen(RoundedRectangleColor);
                // The 2 is the arc's bounding size, not a radius. The inside is always filled
                // white.
                DrawRoundedRectangle(g,new Rectangle(0,0,image.Width,image.Height),2,pen,Color.White);
            }

            if(Text.Length!=0)
            {
                SizeF   sizef=g.MeasureString(Text,Font);
                int left=0;
                int top=0;
                switch(TextAlign)
                {
                    case ContentAlignment.TopLeft:
                        left=3;
                        top=3;
                        break;
                    case ContentAlignment.TopCenter:
                        left=this.Width/2-(int)sizef.Width/2;
                        top=3;
                        break;
                    case ContentAlignment.TopRight:
                        left=this.Width-3-(int)sizef.Width;
                        top=3;
                        break;
                    case ContentAlignment.MiddleLeft:
                        left=3;
                        top=this.Height/2-(int)sizef.Height/2;
                        break;
                    case ContentAlignment.MiddleCenter:
                        left=this.Width/2-(int)sizef.Width/2;
                        top=this.Height/2-(int)sizef.Height/2;
                        break;
                    case ContentAlignment.MiddleRight:
                        left=this.Width-3-(int)sizef.Width;
                        top=this.Height/2-(int)sizef.Height/2;
                        break;
                    case ContentAlignment.BottomLeft:
                        left=3;
                        top=this.Height-3-(int)sizef.Height;
                        break;
                    case ContentAlignment.BottomCenter:
                        left=this.Width/2-(int)sizef.Width/2;
                        top=this.Height-3-(int)sizef.Height;
                        break;
                    case ContentAlignment.BottomRight:
                        left=this.Width-3-(int)sizef.Width;
                        top=this.Height-3-(int)sizef.Height;
                        break;
                }
                g.DrawString(Text,Font,new SolidBrush(ForeColor),left,top);
            }
            return image;
        }

        /// <summary>
        /// Bounds shrink by the pen width rounded up so the stroke stays inside the bitmap. A 1px
        /// pen turns 0,0,50,50 into 1,1,48,48. This sets round caps on the caller's pen.
        /// </summary>
        private void DrawRoundedRectangle( Graphics gfx, Rectangle Bounds, int CornerRadius, Pen DrawPen, Color FillColor )
        {

            int strokeOffset=Convert.ToInt32(Math.Ceiling( DrawPen.Width));
            Bounds= Rectangle.Inflate( Bounds, -strokeOffset, -strokeOffset );
            DrawPen.EndCap=DrawPen.StartCap=System.Drawing.Drawing2D.LineCap.Round;
            
            GraphicsPath gfxPath=new GraphicsPath();
            // CornerRadius is the width and height of each arc's box, so it acts as a diameter.
            // The arcs run clockwise from the top-left, and CloseAllFigures joins them with
            // straight edges.
            gfxPath.AddArc( Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90 );
            gfxPath.AddArc( Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90 );
            gfxPath.AddArc( Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90 );
            gfxPath.AddArc( Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90 );
            gfxPath.CloseAllFigures( );
            // The fill comes before the stroke so the outline is drawn on top of it.
            gfx.FillPath( new SolidBrush( FillColor ), gfxPath );
            gfx.DrawPath( DrawPen, gfxPath );
         }

        /// <summary>
        /// The pressed look is the image scaled into a rectangle inset by 2px on each side. A 50x50
        /// image is drawn at 2,2 as 46x46. Null input gives null.
        /// </summary>
        private Bitmap GetImageDown(Bitmap image)
        {
            if(image==null)return null;
            Bitmap  imagedown=new Bitmap(image.Width,image.Height);
            imagedown.SetResolution(96,96);
            Graphics g=Graphics.FromImage(imagedown);
            g.DrawImage(image,new Rectangle(2,2,image.Width-4,image.Height-4));
            return imagedown;
        }

        /// <summary>
        /// Returns an unchanged copy at the same size, so the automatic hover face looks like the
        /// base image. Null input gives null.
        /// </summary>
        private Bitmap GetImageOver(Bitmap image)
        {
            if(image==null)return null;
            Bitmap  imageover=new Bitmap(image.Width,image.Height);
            imageover.SetResolution(96,96);
            Graphics g=Graphics.FromImage(imageover);
            g.DrawImage(image,0,0);
            return imageover;
        }

        private void ControlSimpleButton_MouseEnter(object sender, EventArgs e)
        {
            // Repaints only when the hover state actually changes.
            if(!IsOver)
            {
                IsOver=true;
                this.Refresh();
            }
        }

        private void ControlSimpleButton_MouseLeave(object sender, EventArgs e)
        {
            if(IsOver)
            {
                IsOver=false;
                this.Refresh();
            }
        }






        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // CSimpleButton
            // 
            this.BackColor = System.Drawing.Color.Transparent;
            this.EnabledChanged += new System.EventHandler(this.CSimpleButton_EnabledChanged);
            this.ResumeLayout(false);

        }

         /// <summary>
         /// Set by the mouse handlers and read only by Paint to choose the face.
         /// </summary>
         private bool IsDown,IsOver;
         /// <summary>
         /// Clears hover and press when Enabled changes, so the control does not show a stale face
         /// afterwards.
         /// </summary>
         private void CSimpleButton_EnabledChanged(object sender, EventArgs e)
        {
             IsOver = false;
             IsDown = false;
             this.Refresh();
        }
    }
}
