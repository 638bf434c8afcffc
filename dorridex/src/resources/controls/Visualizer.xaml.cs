/*
 * Draws a ring-shaped usage gauge whose visible arc and centre text show either a percentage or a
 * size, depending on the display style. Changes to PercentFull or DisplayStyle both go through
 * redrawControl. It caps and may invert the percentage, clips three ellipses from the XAML to a
 * pie wedge with drawEllipsePercentage, and rewrites the label with drawUsageText. After each
 * redraw, the change callbacks also write the new values to SmartPinRegistry. Left clicks cycle
 * the display style, and the Loaded handler does the first draw.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Documents;
using Intel.SmartPinLib;
using Intel.SmartPinLib.Reg;
namespace dorridex.resources.controls
{
    public partial class Visualizer : UserControl
    {
        /// <summary>
        /// Read once per instance when the control is constructed. It is used both as the total for
        /// the SpaceFree figure and as a value written to the registry.
        /// </summary>
        ulong CACHE_SIZE = SmartPinClass.GetCacheSize();
        private const int FONT_SIZE = 10;

        public Visualizer()
        {
            InitializeComponent();
            System.Console.WriteLine("PercentFull == " + PercentFull);
            MouseDown += new System.Windows.Input.MouseButtonEventHandler(Visualizer_MouseDown);
            // PercentFull already defaults to 0.0, and WPF raises the change callback only when
            // the value actually changes, so this assignment does not redraw. The Loaded handler
            // does the first draw.
            PercentFull = 0.0;
            Loaded += new RoutedEventHandler(Visualizer_Loaded);
        }
        void Visualizer_Loaded(object sender, RoutedEventArgs e)
        {
            redrawControl();
        }
        void Visualizer_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // Steps to the next enum value, wrapping from SpaceUsed back to PercentFree.
                // Setting the property fires OnDisplayStyleChanged, which redraws.
                if (DisplayStyle == VisualizerState.SpaceUsed)
                    DisplayStyle = VisualizerState.PercentFree;
                else
                    DisplayStyle++;
                
            }
        }
        public static readonly DependencyProperty PercentFullProperty =
                    DependencyProperty.Register("PercentFull",
                    typeof(double),
                    typeof(Visualizer),
                    new FrameworkPropertyMetadata(
                    0.0,
                    new PropertyChangedCallback(OnPercentFullChanged)));
        private static void OnPercentFullChanged(DependencyObject o,
           DependencyPropertyChangedEventArgs args)
        {

            (o as Visualizer).redrawControl();
            // Runs after the redraw and stores the percentage, the current profile's pinned size
            // and the cache size. It runs on every PercentFull change.
            SmartPinRegistry.SetVisualizerKeys(((Visualizer)o).PercentFull, App.profMan.CurrentProfile.ProfileInfo.PinnedSize, ((Visualizer)o).CACHE_SIZE);

            
        }
        public double PercentFull
        {
            get { return (double)GetValue(PercentFullProperty); }
            set { SetValue(PercentFullProperty, value); }
        }
        // The dependecy property that determines if our Robson discs are in free space or used space
        public static readonly DependencyProperty DisplayStyleProperty =
                    DependencyProperty.Register("DisplayProperty",
                    typeof(VisualizerState),
                    typeof(Visualizer),
                    new FrameworkPropertyMetadata(
                    VisualizerState.PercentFull,
                    new PropertyChangedCallback(OnDisplayStyleChanged)));
        private static void OnDisplayStyleChanged(DependencyObject o,
           DependencyPropertyChangedEventArgs args)
        {
            (o as Visualizer).redrawControl();
            // Stores the style as its integer enum value.
            SmartPinRegistry.SetVisualizerStateKey((int)((Visualizer)o).DisplayStyle);

        }
        public VisualizerState DisplayStyle
        {
            get { return (VisualizerState)GetValue(DisplayStyleProperty); }
            set 
            {
                SetValue(DisplayStyleProperty, value);
            }
        }

        /* drawing routines */
        private void redrawControl()
        {
            // Values above 100 are capped and fractions dropped. For example, 37.8 becomes 37, and
            // in the PercentFree or SpaceFree style it becomes 63.
            double displayValue = Math.Min(PercentFull, 100.0);
            displayValue = Math.Floor(displayValue);

            if ((DisplayStyle == VisualizerState.PercentFree) || (DisplayStyle == VisualizerState.SpaceFree))
                displayValue = 100.0 - displayValue;

                // The same wedge is applied to all three ellipses so the shadow, sweep and glow
                // stay aligned.
                drawEllipsePercentage(ring_dropShadow, displayValue);
                drawEllipsePercentage(ring_blueSweep, displayValue);
                drawEllipsePercentage(outerGlow, displayValue);

                drawUsageText(percentParagraph, displayValue);
        }

        private void drawUsageText(Paragraph myPara, double percentFull)
        {
            // Only the percentage cases use the computed percentage. The space cases ignore the
            // percentFull argument and read the pinned size directly.
            ulong actualDisplayValue = 0;

            // Initialize our string as whole number part
            Run myRun = new Run();
            myRun.FontSize = FONT_SIZE;
            myRun.FontWeight = FontWeights.Normal;

            switch (DisplayStyle)
            {
                case VisualizerState.PercentFree:
                    actualDisplayValue = Convert.ToUInt64(percentFull);
                    myRun.Text = "%";
	                txtLabel.Text = "FREE";
                    break;
                case VisualizerState.PercentFull:
                    actualDisplayValue = Convert.ToUInt64(percentFull);
                    myRun.Text = "%";
	                txtLabel.Text = "FULL";
                    break;
                case VisualizerState.SpaceFree:
                    // Check to see if our limit is over our cache size
                    if (CACHE_SIZE <= App.profMan.CurrentProfile.ProfileInfo.PinnedSize)
                        actualDisplayValue = 0;
                    else
                        actualDisplayValue = CACHE_SIZE - App.profMan.CurrentProfile.ProfileInfo.PinnedSize;
	                txtLabel.Text = "FREE";
                    break;
                case VisualizerState.SpaceUsed:
                    actualDisplayValue = App.profMan.CurrentProfile.ProfileInfo.PinnedSize;
	                txtLabel.Text = "USED";
                    break;
            }
            string whole = actualDisplayValue.ToString();
            if ((DisplayStyle == VisualizerState.SpaceFree) || (DisplayStyle == VisualizerState.SpaceUsed))
            {
                string type;
                // For the two space styles, the raw number is replaced by the formatted number,
                // and the run gets the unit text that the converter returns.
                whole = SmartPinRegistry.ConvertProfileSizeToStr(actualDisplayValue, out type);
                myRun.Text = type;
            }
            // If so does the percent, leave it as % otherwise workout the measurement and display it
            myPara.Inlines.Clear();
            // The number is added as plain text and the unit follows as a separate run at
            // FONT_SIZE. Clearing first stops the old value from staying on screen.
            myPara.Inlines.Add(whole);
            myPara.Inlines.Add(myRun);  

        }

        private void drawEllipsePercentage(Ellipse myEllipse, double percentFull)
        {
            // Converts the percentage to an angle measured counter-clockwise from 3 o'clock, with
            // 0% pointing at 6 o'clock. For example, 25% gives 360 - 180 = 180, which is 9
            // o'clock.
            double angle = ((percentFull * 360) / 100) + 90;
            angle = 360 - angle;

            double t = (Math.PI * angle) / 180;
            double sin = Math.Sin(t);
            double cos = Math.Cos(t);

            // Determine the point that should be shown on the line
            int offset = 20;
            int ellipseWidth = (int)myEllipse.Width;
            int Xoffset = ellipseWidth / 2;
            int x, y;
            x = y = Xoffset;
            Xoffset += offset;

            int x1 = x;
            int y1 = y + Xoffset;

            // Example with width 100 and 25%: the radius is 70, the start point is (50,120) and
            // the end point is (-20,50). Sweeping clockwise from bottom to left covers a quarter
            // turn.
            int x2 = (int)Math.Floor(x + cos * Xoffset);
            int y2 = (int)Math.Floor(y - sin * Xoffset);
            PathFigure figure = new PathFigure();
            figure.StartPoint = new System.Windows.Point(x, y);
            figure.Segments.Add(new LineSegment(new System.Windows.Point(x1, y1), false));

            // Because both radii are equal, the 45 rotation has no visible effect. The large-arc
            // flag is true for sweeps above half a turn, for example 75% gives angle 0. The
            // segments are not stroked, since the figure only serves as a clip.
            figure.Segments.Add(new ArcSegment(new System.Windows.Point(x2, y2), new System.Windows.Size(Xoffset, Xoffset), 45, angle < 180, SweepDirection.Clockwise, false));
            figure.Segments.Add(new LineSegment(new System.Windows.Point(x, y), false));

            PathGeometry geometry = new PathGeometry();

            // At 0% the geometry stays empty, so the clip hides the ellipse entirely.
            if (percentFull > 0)
                geometry.Figures.Add(figure);

            // At 100% the arc's end point matches its start, so the arc would be degenerate.
            // Removing the clip shows the full ellipse instead.
            if (percentFull < 100)
                myEllipse.Clip = geometry;
            else
                myEllipse.Clip = null;
        }
    }
}
