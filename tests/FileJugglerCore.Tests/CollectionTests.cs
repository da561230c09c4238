/*
 * Checks that ObservableCollectionMapper mirrors an observable source into a plain list while
 * dropping items that convert to null. Target positions must be mapped around those dropped items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FileJugglerCore.CustomCollections;
using Xunit;

namespace FileJugglerCore.Tests
{
    public class CollectionTests
    {
        [Fact]
        public void MapperKeepsTargetInStepWhenItemsConvertToNull()
        {
            var source = new ObservableCollection<int>();
            var target = new List<string>();
            new ObservableCollectionMapper<int, string>(source, target) { ConvertItem = i => i < 0 ? null : i.ToString() };

            source.Add(-1);
            source.Add(1);
            source.Insert(2, 2);
            Assert.Equal(new[] { "1", "2" }, target);
            source.RemoveAt(2);
            Assert.Equal(new[] { "1" }, target);
            // Replacing the -1 slot with 3 inserts "3" before "1". Replacing 1 with -2 then
            // removes "1", leaving only "3".
            source[0] = 3;
            source[1] = -2;
            Assert.Equal(new[] { "3" }, target);
            source.Add(4);
            // Move turns the source 3,-2,4 into 4,3,-2, so "4" moves ahead of "3".
            source.Move(2, 0);
            Assert.Equal(new[] { "4", "3" }, target);
        }
    }
}
