/*
 * Tests the Android value converters that map indicator value classes to colours and gradient
 * drawables, and that map flags and row items to visibility, arrow icons and row layouts. Each
 * converter is called directly through the MvvmCross converter interface. The report-level tile
 * and title colours, taken from two converters, serve as reference values: the application-level
 * converters and the gradients are checked against them rather than against fixed colour codes.
 * Because of this, a change to the report palette carries through to every check here.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DeltaMaster.Android;
using DeltaMaster.Android.UI.App;
using DeltaMaster.Android.UI.App.Converters;
using DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView;
using MvvmCross.Converters;
using Pelmerel.Mobile.Commons.Core.DataStructures;
using Pelmerel.Mobile.DeltaMaster.Core.Model;
using Xunit;
using Apps = DeltaMaster.Android.UI.Dashboard.Converters.Applications;
using Color = Android.Graphics.Color;
using ColorDrawable = Android.Graphics.Drawables.ColorDrawable;
using GradientDrawable = Android.Graphics.Drawables.GradientDrawable;
using Reports = DeltaMaster.Android.UI.Dashboard.Converters.Reports;
using ViewStates = Android.Views.ViewStates;

namespace Tests.Droid
{
    public class ConverterTests
    {
        /// <summary>
        /// Every call uses the invariant culture and an object target type, so results depend only
        /// on the value and the parameter.
        /// </summary>
        private static object Convert(IMvxValueConverter converter, object value, object parameter = null) =>
            converter.Convert(value, typeof(object), parameter, CultureInfo.InvariantCulture);

        /// <summary>
        /// Reference tile colour for a value class, read from the report tile background converter.
        /// The cast throws if that converter stops returning a ColorDrawable.
        /// </summary>
        private static Color Tile(int valueClass) => ((ColorDrawable)Convert(new Reports.IndicatorBackgroundConverter(), new IndicatorValueClass(valueClass))).Color;

        /// <summary>
        /// Reference title-bar colour for a value class. The title text converter is expected to
        /// return the same colour.
        /// </summary>
        private static Color Title(int valueClass) => ((ColorDrawable)Convert(new Reports.TitleBackgroundConverter(), new IndicatorValueClass(valueClass))).Color;

        /// <summary>
        /// Sum of the three channels, from 0 to 765, used only to compare how pale two colours are;
        /// white scores 765.
        /// </summary>
        private static int Lightness(Color color) => color.R + color.G + color.B;

        /// <summary>Orientation and colours, e.g. "TopBottom #FFF5AAB3 #FFE2001A".</summary>
        private static string Gradient(object drawable) =>
            ((GradientDrawable)drawable).GetOrientation() + " " + string.Join(" ", ((GradientDrawable)drawable).GetColors().Select(c => new Color(c)));

        [Fact]
        public void ValueClassesColourRedBadGreenGoodGreyNeutralAndTilesPalerTheWeakerTheClass()
        {
            // Covers classes −3 to 3. Negative classes must give a red-dominant colour, positive
            // ones a green-dominant colour, and 0 a pure grey with equal channels. Every colour
            // must be fully opaque.
            for (var valueClass = -3; valueClass <= 3; valueClass++)
            {
                var value = new IndicatorValueClass(valueClass);
                Color tile = Tile(valueClass), title = Title(valueClass);
                Assert.Equal(tile, ((ColorDrawable)Convert(new IndicatorColorConverter(), value)).Color);
                Assert.Equal(title, Convert(new Reports.TitleTextColorConverter(), value));
                foreach (var color in new[] { tile, title })
                {
                    Assert.Equal(255, color.A);
                    if (valueClass < 0)
                        Assert.True(color.R > color.G && color.R > color.B, $"{valueClass}: {color} is not red");
                    else if (valueClass > 0)
                        Assert.True(color.G > color.R && color.G > color.B, $"{valueClass}: {color} is not green");
                    else
                        Assert.True(color.R == color.G && color.G == color.B, $"{color} is not grey");
                }
                // The tile may equal its title bar in lightness but never be darker, so the title
                // always reads as the stronger shade.
                Assert.True(Lightness(tile) >= Lightness(title), $"{valueClass}: tile {tile} is darker than title {title}");
            }
            // A weaker class gives a paler tile, for example class 1 against class 3, and the same
            // holds for the negative side.
            Assert.True(Lightness(Tile(1)) > Lightness(Tile(3)));
            Assert.True(Lightness(Tile(-1)) > Lightness(Tile(-3)));
        }

        [Fact]
        public void GradientsRunFromTheTileColourAndTurnOnlyForABoolParameter()
        {
            var value = new IndicatorValueClass(-2);
            Color tile = Tile(-2), title = Title(-2), white = Color.Argb(255, 255, 255, 255);
            var reports = new Reports.GradientBackgroundConverter();
            // Only a boolean true turns the report gradient to BottomTop; the string "true" leaves
            // it TopBottom, like no parameter.
            Assert.Equal($"TopBottom {tile} {title}", Gradient(Convert(reports, value)));
            Assert.Equal($"TopBottom {tile} {title}", Gradient(Convert(reports, value, "true")));
            Assert.Equal($"BottomTop {tile} {title}", Gradient(Convert(reports, value, true)));

            var application = new ApplicationBackgroundConverter();
            // The application gradient has the opposite default, BottomTop without a parameter,
            // and it fades into white instead of into the title colour.
            Assert.Equal($"BottomTop {tile} {white}", Gradient(Convert(application, value)));
            Assert.Equal($"TopBottom {tile} {white}", Gradient(Convert(application, value, true)));
        }

        [Fact]
        public void ApplicationTilesTakeTheIndicatorsClassAndNeutralWithoutOne()
        {
            // An indicator with class 2 must look like report class 2. An indicator without a
            // value class and a null indicator must both look like the neutral class.
            var cases = new (Indicator, IndicatorValueClass)[]
            {
                (new Indicator { ValueClass = new IndicatorValueClass(2) }, new IndicatorValueClass(2)),
                (new Indicator(), IndicatorValueClass.Neutral),
                (null, IndicatorValueClass.Neutral),
            };
            foreach (var (indicator, value) in cases)
            {
                Assert.Equal(Tile(value.ValueClass), ((ColorDrawable)Convert(new Apps.IndicatorBackgroundConverter(), indicator)).Color);
                Assert.Equal(Title(value.ValueClass), ((ColorDrawable)Convert(new Apps.TitleBackgroundConverter(), indicator)).Color);
                Assert.Equal(Title(value.ValueClass), Convert(new Apps.TitleTextColorConverter(), indicator));
                // The gradients are compared only with the true parameter, so the two converters'
                // defaults may differ.
                Assert.Equal(Gradient(Convert(new Reports.GradientBackgroundConverter(), value, true)), Gradient(Convert(new Apps.GradientBackgroundConverter(), indicator, true)));
            }
        }

        [Fact]
        public void TrueHidesAndRemovesTheView()
        {
            // Android's Gone removes the view from the layout, unlike Invisible, which keeps its
            // space.
            Assert.Equal(ViewStates.Gone, Convert(new Reports.VisibilityConverter(), true));
            Assert.Equal(ViewStates.Visible, Convert(new Reports.VisibilityConverter(), false));
        }

        [Fact]
        public void ArrowPointsDownWhileCollapsedAndUpWhenExpanded()
        {
            // A new tree item starts collapsed; setting Expanded alone must switch the arrow icon.
            var item = new TreeItem(new Tree());
            Assert.Equal(Resource.Drawable.ic_arrow_down_white, Convert(new ArrowDrawableConverter(), item));
            item.Expanded = true;
            Assert.Equal(Resource.Drawable.ic_arrow_top_white, Convert(new ArrowDrawableConverter(), item));
        }

        [Fact]
        public void EachReportViewRowTypeGetsItsOwnLayout()
        {
            var selector = new ReportViewTemplateSelector();
            var layouts = new Dictionary<object, int>
            {
                [new ViewSelectionItem()] = Resource.Layout.row_reportviewselection,
                [new ViewElementItem()] = Resource.Layout.row_reportviewelement,
                [new ViewLoadingItem()] = Resource.Layout.row_reportviewloadingitem,
                [new ViewSearchItem()] = Resource.Layout.row_reportviewsearch,
                [new ViewSearchResultItem()] = Resource.Layout.row_reportviewsearchresultitem,
                [new ViewSearchProxyItem()] = Resource.Layout.row_reportviewsearchproxyitem,
            };
            // Each item goes through the selector twice, first to a view type and then to a layout
            // id, so both mappings must agree.
            foreach (var (item, layout) in layouts)
                Assert.Equal(layout, selector.GetItemLayoutId(selector.GetItemViewType(item)));
            // No two row types may share a layout.
            Assert.Equal(layouts.Count, layouts.Values.Distinct().Count());
        }
    }
}
