/*
 * Tests two ObservableObject behaviours on a small Sample class: Set runs its change callback only
 * when the value actually differs, and DependsOn raises PropertyChanged for dependent properties
 * along a two-step chain.
 */
using System.Collections.Generic;
using SelraNia.Mvvm;
using Xunit;

namespace SelraNia.Tests
{
    public class MvvmTests
    {
        /// <summary>
        /// Value is stored through Set; ValueText depends on Value, and ValueTextLength depends on
        /// ValueText, so a change to Value should reach both.
        /// </summary>
        private class Sample : ObservableObject
        {
            private int _value;
            public int Calls;

            public int Value
            {
                get { return _value; }
                // The callback receives the old and new values; here it only counts how many times
                // it runs.
                set { Set(ref _value, value, (oldValue, newValue) => Calls++); }
            }

            [DependsOn("Value")]
            public string ValueText => _value.ToString();

            [DependsOn("ValueText")]
            public int ValueTextLength => ValueText.Length;
        }

        [Fact]
        public void SetCallbackRunsOnlyWhenTheValueChanges()
        {
            var sample = new Sample();
            sample.Value = 5;
            sample.Value = 5;

            // Assigning the same 5 again leaves the count at one.
            Assert.Equal(1, sample.Calls);
        }

        [Fact]
        public void DependsOnRaisesTheDependentPropertiesInTurn()
        {
            var sample = new Sample();
            var raised = new List<string>();
            sample.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            sample.Value = 7;

            // The changed property comes first, then each dependent in turn, including
            // ValueTextLength, which is reached only through ValueText.
            Assert.Equal(new[] { "Value", "ValueText", "ValueTextLength" }, raised);
        }
    }
}
