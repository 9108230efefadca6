/*
 * Checks that ColudJsonHelper writes indented JSON by default and one-line JSON when given 0,
 * leaves out null properties, and reads JSON back either by a runtime Type or by a generic
 * argument, with null input giving the type's default.
 */
using LCT.Utils.Helpers;
using System.Collections.Generic;
using Xunit;

namespace LCT.Utils.Tests
{
    public class ColudJsonHelperTests
    {
        public class Card
        {
            public string Name { get; set; }
            public int Index { get; set; }
        }

        [Fact]
        public void SerializeObject_IndentsByDefault_OneLineWithZero_LeavesOutNull()
        {
            Card card = new Card { Index = 3 };

            // Name is null here, so only Index is written; the Replace turns Windows line endings
            // into "\n", so the expected text matches on any platform.
            Assert.Equal("{\n  \"Index\": 3\n}", ColudJsonHelper.SerializeObject(card).Replace("\r\n", "\n"));
            Assert.Equal("{\"Name\":\"A\",\"Index\":3}", ColudJsonHelper.SerializeObject(new Card { Name = "A", Index = 3 }, 0));
        }

        [Fact]
        public void DeserializeObject_ByTypeAndGeneric_NullGivesDefault()
        {
            Card byType = (Card)ColudJsonHelper.DeserializeObject("{\"Name\":\"A\",\"Index\":3}", typeof(Card));
            List<int> list = ColudJsonHelper.DeserializeObject<List<int>>("[1,2]");

            Assert.Equal("A", byType.Name);
            Assert.Equal(3, byType.Index);
            Assert.Equal(new List<int> { 1, 2 }, list);
            // A null string gives null for a class type rather than an exception.
            Assert.Null(ColudJsonHelper.DeserializeObject<Card>(null));
        }
    }
}
