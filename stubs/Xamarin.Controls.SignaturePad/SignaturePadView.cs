// Stand-in for Xamarin.Controls.SignaturePad's SignaturePadView: a pad (with its caption, prompt and line)
// keeping the strokes drawn on it (the device's `draw` command), drawn with SkiaSharp by GetImage.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using SkiaSharp;
using Color = Android.Graphics.Color;

namespace Xamarin.Controls
{
    public class SignaturePadView : RelativeLayout, StandIn.IStrokeTarget, StandIn.IScreenText
    {
        readonly List<PointF[]> strokes = new List<PointF[]>();

        public SignaturePadView(Context context) : base(context) { Init(context); }
        public SignaturePadView(Context context, IAttributeSet attrs) : base(context, attrs) { Init(context); }

        void Init(Context context)
        {
            SignatureLine = new View(context);
            SignaturePrompt = new TextView(context) { Text = "X" };
            Caption = new TextView(context) { Text = "Sign here" };
            AddView(SignatureLine);
            AddView(SignaturePrompt);
            AddView(Caption);
        }

        public TextView Caption { get; private set; }
        public TextView SignaturePrompt { get; private set; }
        public View SignatureLine { get; private set; }

        public Color StrokeColor { get; set; } = Color.Black;
        public float StrokeWidth { get; set; } = 2f;
        public new Color BackgroundColor
        {
            get => base.BackgroundColor ?? Color.Transparent;
            set => SetBackgroundColor(value);
        }

        public bool IsBlank => strokes.Count == 0;

        /// <summary>Every stroke's points, the strokes parted by PointF.Empty.</summary>
        public PointF[] Points => strokes.SelectMany((s, i) => i == 0 ? s : s.Prepend(PointF.Empty)).ToArray();

        public void Clear() => strokes.Clear();

        /// <summary>The strokes in StrokeColor on BackgroundColor, the whole pad (the app never asks for it cropped).</summary>
        public Android.Graphics.Bitmap GetImage(bool shouldCrop = true, bool keepAspectRatio = true)
        {
            var metrics = Context.Resources.DisplayMetrics;
            // The bitmap takes the display's size, not the pad's, and shouldCrop and
            // keepAspectRatio are ignored, while the library crops to the strokes when shouldCrop
            // is true.
            var bitmap = new SKBitmap(Math.Max(1, metrics.WidthPixels), Math.Max(1, metrics.HeightPixels));
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { Color = Skia(StrokeColor), StrokeWidth = StrokeWidth, IsStroke = true, IsAntialias = true, StrokeCap = SKStrokeCap.Round, StrokeJoin = SKStrokeJoin.Round })
            {
                canvas.Clear(Skia(BackgroundColor));
                foreach (var stroke in strokes)
                {
                    if (stroke.Length == 1) canvas.DrawPoint(stroke[0].X, stroke[0].Y, paint);
                    for (int i = 1; i < stroke.Length; i++) canvas.DrawLine(stroke[i - 1].X, stroke[i - 1].Y, stroke[i].X, stroke[i].Y, paint);
                }
            }
            return new Android.Graphics.Bitmap(bitmap);
        }

        static SKColor Skia(Color c) => new SKColor(c.R, c.G, c.B, c.A);

        void StandIn.IStrokeTarget.AddStroke(PointF[] points) => strokes.Add(points);

        string StandIn.IScreenText.ScreenText => IsBlank ? "[signature: blank]" : "[signature: " + strokes.Count + " stroke(s)]";
    }
}
