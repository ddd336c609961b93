/*
 * Checks three commons helpers: how the string manager picks a culture, falls back and fills
 * placeholders; how the tree's list of visible rows follows expansion; and the enumerable join and
 * index helpers. Each fact builds its own objects, so no state is shared between facts.
 */
using System;
using System.Globalization;
using System.Linq;
using Pelmerel.Mobile.Commons.Core.DataStructures;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.Commons.Core.Localization;
using Xunit;

namespace Tests.Commons
{
    public class StringManagerCoreTests
    {
        [Fact]
        public void PicksFirstPreferredCultureWithStringsAndFallsBackToEnglish()
        {
            // French comes first, but only German and English texts are added below, so German
            // becomes the resource culture.
            var manager = new StringManagerCore(new[] { new CultureInfo("fr"), new CultureInfo("de") });
            manager.AddString("Hello", "Hallo {}", "Hello {}");
            // This key exists only in English, so it is answered in English even while the culture
            // is German.
            manager.AddString("OnlyEnglish", new CultureInfo("en"), "english");

            Assert.Equal("de", manager.ResourceCulture.Name);
            Assert.Equal("Hallo Welt", manager.GetString("Hello", "Welt"));
            Assert.Equal("english", manager.GetString("OnlyEnglish"));
            // A key with no string at all yields an empty string rather than an exception.
            Assert.Equal("", manager.GetString("Missing"));

            // Italian has no strings, so the override falls back to English instead of keeping
            // German.
            manager.CultureOverride = new CultureInfo("it");
            Assert.Equal("en", manager.ResourceCulture.Name);
        }

        [Fact]
        public void InsertionsFillPlaceholdersInOrderAndKeepEscapedBraces()
        {
            // Only one insertion is given, so the first {} takes "3" and the second becomes empty.
            Assert.Equal("3 of ", StringManagerCore.ApplyInsertions("{} of {}", new[] { "3" }));
            // Doubled braces are escapes, so "{{a}}" becomes "{a}", and the two {} take 1 and 2 in
            // order.
            Assert.Equal("{a} 1-2", StringManagerCore.ApplyInsertions("{{a}} {}-{}", new[] { "1", "2" }));
        }
    }

    public class TreeTests
    {
        [Fact]
        public void VisibleItemsFollowExpansionAndEnsureVisibleExpandsAncestors()
        {
            var tree = new Tree();
            var top = new TreeItem(tree);
            var child = new TreeItem(tree);
            var grandChild = new TreeItem(tree);
            tree.Add(top);
            top.Add(child);
            child.Add(grandChild);
            // Nothing is expanded yet, so only the top item is visible after the update.
            tree.UpdateVisibleItems();

            Assert.Equal(new[] { top }, tree.VisibleItems);
            // Items that are not visible have no row.
            Assert.Null(grandChild.Row);
            // Levels count from 1 at the top, so the third nested item is at level 3.
            Assert.Equal(3, grandChild.Level);

            // Expanding every ancestor changes the tree, which the out flag reports.
            tree.EnsureItemIsVisible(grandChild, out bool changed);
            Assert.True(changed);
            Assert.Equal(new[] { top, child, grandChild }, tree.VisibleItems);
            // Rows are zero-based positions in VisibleItems: top 0, child 1, grandChild 2.
            Assert.Equal(2, grandChild.Row);
            Assert.Same(top, grandChild.GetParentAtLevel(1));
            // There is no parent at the item's own level, so the call yields null.
            Assert.Null(grandChild.GetParentAtLevel(3));

            tree.SetItemExpanded(top, false);
            Assert.Equal(new[] { top }, tree.VisibleItems);
            // FindItem still reaches items that collapsing has hidden.
            Assert.Same(grandChild, tree.FindItem(tree.RootItem, i => i == grandChild));
        }

        [Fact]
        public void WaitingChildMarksChildrenNotYetAvailable()
        {
            var tree = new Tree();
            var item = new TreeItem(tree);
            // The waiting child makes HasChildren true while the real children are not yet
            // available.
            item.SetWaitingChild(new TreeItem(tree));
            Assert.True(item.HasChildren);
            Assert.False(item.ChildrenAvailable);

            // Setting an empty list replaces the waiting child, so HasChildren turns false.
            item.SetChildren(Enumerable.Empty<TreeItem>());
            Assert.False(item.HasChildren);
        }
    }

    public class EnumerableExtensionsTests
    {
        [Fact]
        public void JoinAndIndexOf()
        {
            // Without a separator, Join puts a single space between items.
            Assert.Equal("a b", new[] { "a", "b" }.Join());
            Assert.Equal("a/b", new[] { "a", "b" }.Join("/"));
            Assert.Equal(1, new[] { "a", "b" }.AsEnumerable().IndexOf("b"));
            // A missing item gives -1; found items give their zero-based position.
            Assert.Equal(-1, new[] { "a" }.AsEnumerable().IndexOf("c"));
        }
    }
}
