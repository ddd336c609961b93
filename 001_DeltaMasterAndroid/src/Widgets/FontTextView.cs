/*
 * A TextView that picks one of the app's Light, Medium or Regular typefaces from the FontTextView
 * styleable typeface attribute when inflated with attributes. It keeps the chosen font in
 * InitialTypeface. The TextColor and SetTypeface members are thin wrappers over the base setters.
 */
using System;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Util;
using Android.Widget;

using DeltaMaster.Android.UI.Utils;

namespace DeltaMaster.Android.Widgets
{
    public class FontTextView : TextView
    {
        const int Light = 0;
        const int Medium = 1;
        const int Regular = 2;
        private Typeface _font = Typefaces.Regular;
        private Color _textColor;

        public Typeface InitialTypeface { get; set; }

        /// <summary>
        /// Without attributes, Initialize is skipped: the TextView keeps its default font and
        /// InitialTypeface stays null.
        /// </summary>
        public FontTextView(Context context) : base(context)
        {
        }

        public FontTextView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize(context, attrs);
        }

        public FontTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize(context, attrs);
        }

        private void Initialize(Context context, IAttributeSet attrs)
        {
            // Any failure while reading attributes or applying the font is swallowed, and the
            // TextView keeps its current font.
            try
            {
                TypedArray typedArray = context.ObtainStyledAttributes(attrs, Resource.Styleable.FontTextView);
                // A missing attribute reads as 0, which selects Light rather than the Regular
                // default of the field.
                var value = typedArray.GetInt(Resource.Styleable.FontTextView_typeface, 0);
                typedArray.Recycle();

                _font = ObtainTypeface(value);
                InitialTypeface = _font;
                SetTypeface(_font);
            }
            catch (Exception)
            {
            }
        }

        public Color TextColor
        {
            get => _textColor;
            set
            {
                _textColor = value;
                SetTextColor(_textColor);
            }
        }

        public void SetText(string text)
        {
            base.SetText(text, BufferType.Normal);
        }

        /// <summary>
        /// Hides the one-argument base method and always applies the Normal style.
        /// </summary>
        public new void SetTypeface(Typeface font)
        {
            this.SetTypeface(font, TypefaceStyle.Normal);
        }

        private Typeface ObtainTypeface(int typefaceValue)
        {
            // 0 maps to Light, 1 maps to Medium, and 2 or any other value maps to Regular.
            switch (typefaceValue)
            {
                case Light:
                    return Typefaces.Light;
                case Medium:
                    return Typefaces.Medium;
                default:
                    return Typefaces.Regular;
            }
        }
    }
}
