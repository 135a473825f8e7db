// Stand-in for the SlideGauge control of an outside control library that cannot be had here: a
// horizontal scale from 0 to 100 with large ticks every 10 and SmallTickCount ticks between them,
// a bar in the shadow colour up to the value and the needle at the value.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace cbg.WindowsForms.Gauge
{
    public class SlideGauge : Control
    {
        private float _value;
        private Color _shadowColor = Color.Green;
        private Color _needleColor = Color.Black;
        private int _smallTickCount = 4;
        private BorderStyle _borderStyle = BorderStyle.None;

        public SlideGauge()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public float Value
        {
            get { return _value; }
            set { _value = value; Invalidate(); }
        }

        public Color ShadowColor
        {
            get { return _shadowColor; }
            set { _shadowColor = value; Invalidate(); }
        }

        public Color NeedleColor
        {
            get { return _needleColor; }
            set { _needleColor = value; Invalidate(); }
        }

        public int SmallTickCount
        {
            get { return _smallTickCount; }
            set { _smallTickCount = value; Invalidate(); }
        }

        public BorderStyle BorderStyle
        {
            get { return _borderStyle; }
            set { _borderStyle = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics;
            var scale = Rectangle.Inflate(ClientRectangle, -6, -4);
            var x = scale.Left + scale.Width * Math.Max(0f, Math.Min(100f, _value)) / 100f;
            using (var shadow = new SolidBrush(_shadowColor))
            using (var ticks = new Pen(ForeColor))
            using (var needle = new Pen(_needleColor, 2))
            {
                g.FillRectangle(shadow, scale.Left, scale.Top, x - scale.Left, scale.Height / 2f);
                var steps = 10 * (_smallTickCount + 1);
                for (var i = 0; i <= steps; i++)
                {
                    var tickX = scale.Left + scale.Width * i / (float)steps;
                    var large = i % (_smallTickCount + 1) == 0;
                    g.DrawLine(ticks, tickX, scale.Bottom, tickX, scale.Bottom - (large ? scale.Height / 2f : scale.Height / 4f));
                }

                g.DrawLine(needle, x, scale.Top, x, scale.Bottom);
            }

            if (_borderStyle == BorderStyle.FixedSingle)
            {
                ControlPaint.DrawBorder(g, ClientRectangle, Color.Black, ButtonBorderStyle.Solid);
            }
            else if (_borderStyle == BorderStyle.Fixed3D)
            {
                ControlPaint.DrawBorder3D(g, ClientRectangle);
            }

            base.OnPaint(e);
        }
    }
}
