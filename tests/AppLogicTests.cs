/*
 * Tests three things: the manager's reflection-based collection of exposed values, the event and
 * data object registry of PageCustomizationContext, and the text round trip of
 * UserQueryNamedParameterUtil. The nested AppLogic class supplies one exposed property of each
 * shape. The test class's own Order and Count properties give the context lambdas something to
 * name.
 */
using System;
using System.Collections.Generic;
using AppLogicBaseCustomization;
using BxServiceCommon.Data;
using Xunit;

namespace AppLogicBaseCustomization.Tests
{
    public class OrderLine
    {
        public string Code { get; set; }
        public int Qty { get; set; }
    }

    public class Shelf
    {
        public string Name { get; set; }
        /// <summary>
        /// The indexer takes a parameter; the key set expected below holds only Shelf.Name for this
        /// class.
        /// </summary>
        public int this[int slot] { get { return slot; } }
    }

    public class AppLogicTests
    {
        /// <summary>
        /// Count is protected yet expected among the values, Other is tied to screen Stock and so
        /// absent for Orders, and NotExposed lacks the attribute.
        /// </summary>
        class AppLogic
        {
            [CustomExposedProperty("Customer")]
            public string Customer { get { return "C1"; } }
            [CustomExposedProperty("Count", "Orders")]
            protected int Count { get { return 3; } }
            [CustomExposedProperty("Other", "Stock")]
            public int Other { get { return 9; } }
            public int NotExposed { get { return 1; } }
            /// <summary>
            /// An object property is expected to expand into one key per property, such as
            /// Order.Code and Order.Qty.
            /// </summary>
            [CustomExposedProperty("Order")]
            public OrderLine Order { get; set; }
            /// <summary>
            /// A list of objects gives one key per element property, with the elements' values
            /// joined by ##: Code of A and B gives "A##B".
            /// </summary>
            [CustomExposedProperty("Lines", "Orders")]
            public List<OrderLine> Lines { get; set; }
            /// <summary>
            /// Left null, Note is still expected as a key, with a null value.
            /// </summary>
            [CustomExposedProperty("Note")]
            public string Note { get; set; }
            [CustomExposedProperty("Price")]
            public decimal Price { get { return 1.5m; } }
            /// <summary>
            /// A list of strings gives a single key whose items are joined by ##, here
            /// "new##urgent".
            /// </summary>
            [CustomExposedProperty("Tags")]
            public List<string> Tags { get; set; }
            [CustomExposedProperty("Shelf")]
            public Shelf Shelf { get; set; }
        }

        [Fact]
        public void ExposedValuesAreCollectedForTheScreen()
        {
            var al = new AppLogic
            {
                Order = new OrderLine { Code = "A", Qty = 2 },
                Lines = new List<OrderLine> { new OrderLine { Code = "A", Qty = 2 }, new OrderLine { Code = "B", Qty = 5 } },
                Tags = new List<string> { "new", "urgent" },
                Shelf = new Shelf { Name = "S1" }
            };
            // The manager gets no service, so this call is expected to work from reflection alone.
            var values = new CustomizationManager(null, "app", false).GetALObjectValuesByAttributes(new object[] { al }, "Orders");

            // Comparing a SortedSet checks the names while ignoring their order.
            Assert.Equal(new[] { "Count", "Customer", "Lines.Code", "Lines.Qty", "Note", "Order.Code", "Order.Qty", "Price", "Shelf.Name", "Tags" }, new SortedSet<string>(values.Keys));
            Assert.Equal("C1", values["Customer"]);
            Assert.Equal(3, values["Count"]);
            Assert.Equal(2, values["Order.Qty"]);
            Assert.Equal("A##B", values["Lines.Code"]);
            Assert.Equal("2##5", values["Lines.Qty"]);
            Assert.Null(values["Note"]);
            Assert.Equal(1.5m, values["Price"]);
            Assert.Equal("new##urgent", values["Tags"]);
            Assert.Equal("S1", values["Shelf.Name"]);
        }

        public OrderLine Order { get; set; }
        public int Count { get; set; }

        [Fact]
        public void ContextHoldsEventsAndDataObjects()
        {
            var context = new PageCustomizationContext();
            context.AddEvent("Save");
            Order = new OrderLine { Code = "A" };
            var line = new OrderLine { Code = "B" };
            // In the lambda form, the key Order comes from the property's name and the instance
            // from its current value; the next call states the name and type directly.
            context.AddDataObject(() => this.Order);
            context.AddDataObject(line, "Line", typeof(OrderLine));

            Assert.True(context.HasEvent("Save"));
            Assert.False(context.HasEvent("Print"));
            Assert.Same(Order, context.DataObjectInstances["Order"]);
            Assert.Same(line, context.DataObjectInstances["Line"]);
            // Each data object is expected to map to the property names of its type, here Code and
            // Qty.
            Assert.Equal(new[] { "Code", "Qty" }, context.DataObjects["Order"]);
            Assert.Equal(new[] { "Code", "Qty" }, context.DataObjects["Line"]);
            Assert.Equal("Count", PageCustomizationContext.GetPropertyName<object>(() => this.Count));
        }

        [Fact]
        public void ValuesRoundTripWithTheirTypes()
        {
            var date = new DateTime(2026, 12, 13, 10, 30, 5, DateTimeKind.Utc);
            // Null is included, and Serialize leaves its Type and Value null.
            foreach (object value in new object[] { 42, 12.50m, date, "text", null })
            {
                UserQueryNamedParameter p = UserQueryNamedParameterUtil.Serialize("X", value);
                object back = UserQueryNamedParameterUtil.DeserializeObjValue(p.Type, p.Value);
                Assert.Equal(value, back);
                // The types are compared too, so that 12.50m is not accepted as another numeric
                // type of equal value.
                Assert.Equal(value?.GetType(), back?.GetType());
            }
            Assert.Equal("System.Decimal", UserQueryNamedParameterUtil.Serialize("X", 12.50m).Type);
            // RoundtripKind keeps the Z suffix as DateTimeKind.Utc.
            Assert.Equal(DateTimeKind.Utc, ((DateTime)UserQueryNamedParameterUtil.DeserializeObjValue("System.DateTime", "2026-12-13T10:30:05Z")).Kind);
            // Type.GetType gives null for a name it cannot resolve, so the text comes back
            // unchanged.
            Assert.Equal("abc", UserQueryNamedParameterUtil.DeserializeObjValue("Shop.Money", "abc"));
        }
    }
}
