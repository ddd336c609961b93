/*
 * Works out, in pixels, how the dashboard lays out report lists and where a pop-up context menu
 * goes, from dimension resources and the display metrics. SetupRecyclerView picks a grid or a list
 * by the wide-screen flag, and the grid column count feeds both padding calculations. The two
 * context-menu methods take a clicked view's on-screen location as [x, y]. They subtract the
 * status bar height to get window coordinates and choose among candidate positions. The dashboard
 * variant clamps side positions vertically through MakeVerticalCorrection.
 */
using System;
using Android.Content;
using DeltaMasterApp.Mvx.Core.Utils;
using AndroidX.RecyclerView.Widget;
using Android.Util;
using DeltaMaster.Android.Utils;
using Pelmerel.Mobile.DeltaMaster.Core.Utils;
using MvvmCross.DroidX.RecyclerView;

namespace DeltaMaster.Android.Views.Dashboard.Common
{
    static class UIHelper
    {
        //COLUMSSPAN static methods

        public static void SetupRecyclerView(Context context, MvxRecyclerView recyclerView)
        {
            RecyclerView.LayoutManager layoutManager;
            // Wide screens get a grid with as many columns as fit the screen width, and other
            // screens get a single-column list.
            if (context.Resources.GetBoolean(Resource.Boolean.isWideScreen))
            {
                layoutManager = new GridLayoutManager(context, CalculateGridColumnCount(context));
            }
            else
            {
                layoutManager = new LinearLayoutManager(context);
            }
            recyclerView.SetLayoutManager(layoutManager);
        }

        public static int CalculateGridColumnCount(Context context)
        {
            var screenWidth = context.Resources.DisplayMetrics.WidthPixels;
            var reportThumbnailWidth = context.Resources.GetDimensionPixelSize(Resource.Dimension.report_column_width);

            // Integer division floors the count. For example, a width of 1080 and a column width
            // of 320 give 3 columns. A screen narrower than one column still gets 1.
            return Math.Max(1, screenWidth / reportThumbnailWidth);
        }

        /// <summary>
        /// Centers each thumbnail in its grid cell by returning half the space the cell leaves
        /// beside it. Example: width 1080 with a column width of 320 gives 3 columns, so a cell is
        /// 360; a thumbnail of 300 leaves 60, and the padding is 30. The column count uses
        /// report_column_width but the subtraction uses report_thumbnail_width, so a thumbnail
        /// wider than a cell gives a negative result.
        /// </summary>
        public static int CalculateGridSidePadding(Context context)
        {
            var screenWidth = context.Resources.DisplayMetrics.WidthPixels;
            var reportThumbnailWidth = context.Resources.GetDimensionPixelSize(Resource.Dimension.report_thumbnail_width);

            var gridColumnCount = CalculateGridColumnCount(context);
            return (screenWidth / gridColumnCount - reportThumbnailWidth) / 2;
        }

        public static int CalculateGridTopBottomPadding(Context context)
        {
            int sideMarginOffset = context.Resources.GetDimensionPixelSize(Resource.Dimension.report_margin_offset);

            // Example: a side padding of 30 and a margin offset of 8 give 22, which
            // ReportDashboardFragment applies as top and bottom padding.
            return CalculateGridSidePadding(context) - sideMarginOffset;
        }

        public static int GetStatusbarHeight(Context context)
        {
            // Looks the platform's status bar dimension up by name. GetIdentifier returns 0 when
            // no such resource exists, so the height then counts as 0.
            var resourceId = context.Resources.GetIdentifier("status_bar_height", "dimen", "android");
            if (resourceId > 0)
            {
                return context.Resources.GetDimensionPixelSize(resourceId);
            }
            return 0;
        }

        //COLUMSSPAN static methods END

        public static ContextMenuPosition CalculateContextMenuPositionReportTree(Context context, int[] clickedLocation, int contextMenuItemCount)
        {

            var buttonSize = context.Resources.GetDimensionPixelSize(Resource.Dimension.context_menu_button_top_height);
            var statusBarHeight = GetStatusbarHeight(context);
            var contextMenuButtonSize = context.Resources.GetDimensionPixelSize(Resource.Dimension.context_menu_button_size);
            var sideMarginOffset = context.Resources.GetDimensionPixelSize(Resource.Dimension.context_menu_button_width);
            // Menu height is the item heights plus one divider between each pair. Example: 3 items
            // of 48 with dividers of 2 give 144 + 4 = 148.
            var contextMenuHeight = context.Resources.GetDimensionPixelSize(Resource.Dimension.context_menu_button_size) * contextMenuItemCount + context.Resources.GetDimensionPixelSize(Resource.Dimension.default_divider_height) * (contextMenuItemCount - 1);

            var reportThumbnailWidth = context.Resources.GetDimensionPixelSize(Resource.Dimension.report_tree_thumbnail_width);

            // X does not depend on the click's x coordinate; it is the same for both candidates.
            // This position sets no CalloutType, so it keeps the property's default.
            ContextMenuPosition positionBelow = new ContextMenuPosition
            {
                X = (reportThumbnailWidth - sideMarginOffset) / 2,
                Y = clickedLocation[1] + contextMenuButtonSize - statusBarHeight
            };

            ContextMenuPosition positionAbove = new ContextMenuPosition
            {
                X = (reportThumbnailWidth - sideMarginOffset) / 2,
                Y = clickedLocation[1] - buttonSize - contextMenuHeight - statusBarHeight,
                CalloutType = CalloutType.Down
            };

            // The menu goes above only if the space between the status bar and the click holds the
            // menu plus two button heights. Example: click y 900, status bar 60, button 40 and
            // menu 148 give 900 - 60 - 80 - 148 = 612 > 0, so it goes above.
            if (clickedLocation[1] - statusBarHeight - 2 * buttonSize - contextMenuHeight > 0)
            {
                return positionAbove;
            }
            else
            {
                return positionBelow;
            }
        }

        /// <summary>
        /// Tries a placement beside, above or below the clicked thumbnail, in this order: left
        /// screen edge, right screen edge, room above, room below, then whichever side has more
        /// space.
        /// </summary>
        public static ContextMenuPosition CalculateContextMenuPositionDashboard(Context context, int[] clickedLocation, int contextMenuItemCount)
        {
            var metrics = context.Resources.DisplayMetrics;
            int screenWidth = metrics.WidthPixels;
            int screenHeight = metrics.HeightPixels;

            var buttonWidth = context.Resources.GetDimensionPixelSize(Resource.Dimension.context_menu_button_width);
            var contextMenuHeight = context.Resources.GetDimensionPixelSize(Resource.Dimension.context_menu_button_size) * contextMenuItemCount + context.Resources.GetDimensionPixelSize(Resource.Dimension.default_divider_height) * (contextMenuItemCount - 1);

            // In this method the thumbnail width serves as the offset, and it also stands for the
            // clicked item's size.
            var sideMarginOffset = context.Resources.GetDimensionPixelSize(Resource.Dimension.report_thumbnail_width);
            var buttonSize = context.Resources.GetDimensionPixelSize(Resource.Dimension.context_menu_button_top_height);

            int statusbarHeight = GetStatusbarHeight(context);


            // Places the menu to the right of the item, with its callout on its left side pointing
            // back. Y centers the menu on the item: click y minus half of (menu height - thumbnail
            // width).
            ContextMenuPosition positionLeft = new ContextMenuPosition
            {
                X = clickedLocation[0] + sideMarginOffset,
                Y = clickedLocation[1] - (contextMenuHeight - sideMarginOffset) / 2 - statusbarHeight,
                CalloutType = CalloutType.Left
            };

            // Places the menu to the left of the item, moved back by its own width plus the button
            // spacing.
            ContextMenuPosition positionRight = new ContextMenuPosition
            {
                X = clickedLocation[0] - buttonSize - buttonWidth,
                Y = clickedLocation[1] - (contextMenuHeight - sideMarginOffset) / 2 - statusbarHeight,
                CalloutType = CalloutType.Right
            };

            // The two vertical candidates center the menu horizontally on the thumbnail.
            ContextMenuPosition positionBottom = new ContextMenuPosition
            {
                X = clickedLocation[0] - (buttonWidth - sideMarginOffset) / 2,
                Y = clickedLocation[1] + sideMarginOffset - statusbarHeight,
                CalloutType = CalloutType.Up
            };

            ContextMenuPosition positionTop = new ContextMenuPosition
            {
                X = clickedLocation[0] - (buttonWidth - sideMarginOffset) / 2,
                Y = clickedLocation[1] - buttonSize - contextMenuHeight - statusbarHeight,
                CalloutType = CalloutType.Down
            };

            // An item starting within one thumbnail width of the left edge is in the first column,
            // so the menu opens to its right.
            if (clickedLocation[0] < sideMarginOffset)
            {
                return MakeVerticalCorrection(positionLeft, contextMenuHeight, screenHeight, statusbarHeight, buttonSize);
            }
            else if (screenWidth - clickedLocation[0] - sideMarginOffset < sideMarginOffset)
            {
                return MakeVerticalCorrection(positionRight, contextMenuHeight, screenHeight, statusbarHeight, buttonSize);
            }
            else if (clickedLocation[1] - statusbarHeight - 2 * buttonSize - contextMenuHeight > 0)
            {
                return positionTop;
            }
            else if (clickedLocation[1] + sideMarginOffset + statusbarHeight + 2 * buttonSize + contextMenuHeight <= screenHeight)
            {
                return positionBottom;
            }
            else
            {
                // When the menu fits neither above nor below, it goes to the side where more space
                // remains beside the item.
                if (clickedLocation[0] > screenWidth - clickedLocation[0] - sideMarginOffset)
                {
                    return positionRight;
                }
                else
                {
                    return positionLeft;
                }
            }
        }

        /// <summary>
        /// Keeps a side-placed menu inside the screen vertically, leaving contextMenuSpacing (the
        /// button height passed in) as a margin. It returns a new position and leaves the given one
        /// unchanged. Example: screen 1920, status bar 60, menu 148, spacing 40 and Y 1700 give
        /// 1948 &gt;= 1920, so Y becomes 1920 - 60 - 148 - 40 = 1672.
        /// </summary>
        private static ContextMenuPosition MakeVerticalCorrection(ContextMenuPosition position, int contextMenuHeight, int screenHeight, int statusbarHeight, int contextMenuSpacing)
        {
            if (position.Y < contextMenuSpacing)
            {
                return new ContextMenuPosition
                {
                    X = position.X,
                    Y = contextMenuSpacing,
                    CalloutType = position.CalloutType
                };
            }
            else if (position.Y + statusbarHeight + contextMenuHeight + contextMenuSpacing >= screenHeight)
            {
                return new ContextMenuPosition
                {
                    X = position.X,
                    Y = screenHeight - statusbarHeight - contextMenuHeight - contextMenuSpacing,
                    CalloutType = position.CalloutType
                };
            }
            return position;
        }
    }
}
