// Stand-in for the Syncfusion.EJ2.AspNet.Core package, which no registry here serves:
// the request types that the EJ2 grid's UrlAdaptor posts, and the search, sort, filter
// and paging over a list of records, by property name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Syncfusion.EJ2.Base
{
    /// <summary>
    /// Syncfusion's DataManagerRequest has more members, such as Group, Aggregates and Select; this
    /// stub keeps only paging, counts, sorting, search and filters.
    /// </summary>
    public class DataManagerRequest
    {
        public int Skip { get; set; }
        public int Take { get; set; }
        public bool RequiresCounts { get; set; }
        public List<Sort> Sorted { get; set; }
        public List<SearchFilter> Search { get; set; }
        public List<WhereFilter> Where { get; set; }
    }

    /// <summary>
    /// Syncfusion's CRUDModel&lt;T&gt; also carries Value, Action, KeyColumn, Added, Changed and
    /// Deleted; this stub has only Key.
    /// </summary>
    public class CRUDModel<T> where T : class
    {
        public object Key { get; set; }
    }

    public class Sort
    {
        public string Name { get; set; }
        public string Direction { get; set; }
    }

    public class SearchFilter
    {
        public List<string> Fields { get; set; }
        public string Operator { get; set; }
        public object Key { get; set; }
        public bool IgnoreCase { get; set; }
    }

    public class WhereFilter
    {
        public string Field { get; set; }
        public string Operator { get; set; }
        public object value { get; set; }
        public bool IgnoreCase { get; set; }
        public bool IsComplex { get; set; }
        public string Condition { get; set; }
        public List<WhereFilter> predicates { get; set; }
    }

    public class DataOperations
    {
        public IEnumerable PerformSearching(IEnumerable source, List<SearchFilter> search)
        {
            return source.Cast<object>().Where(item => search.All(s =>
                s.Fields.Any(f => Matches(Get(item, f), s.Operator, s.Key, s.IgnoreCase, true)))).ToList();
        }

        // Das Grid schickt die zuerst sortierte Spalte zuletzt: stabil nacheinander sortieren
        public IEnumerable PerformSorting(IEnumerable source, List<Sort> sorted)
        {
            var list = source.Cast<object>();
            foreach (Sort s in sorted)
            {
                Func<object, object> key = item => Get(item, s.Name);
                list = s.Direction == "descending" ? list.OrderByDescending(key, Comparer<object>.Create(Compare)).ToList()
                    : list.OrderBy(key, Comparer<object>.Create(Compare)).ToList();
            }
            return list;
        }

        public IEnumerable PerformFiltering(IEnumerable source, List<WhereFilter> where, string operation)
        {
            return source.Cast<object>().Where(item => where.All(w => Matches(item, w, operation))).ToList();
        }

        public IEnumerable PerformSkip(IEnumerable source, int skip)
        {
            return source.Cast<object>().Skip(skip).ToList();
        }

        public IEnumerable PerformTake(IEnumerable source, int take)
        {
            return source.Cast<object>().Take(take).ToList();
        }

        private static bool Matches(object item, WhereFilter w, string operation)
        {
            if (!w.IsComplex)
                return Matches(Get(item, w.Field), w.Operator ?? operation, w.value, w.IgnoreCase, false);
            return w.Condition == "or" ? w.predicates.Any(p => Matches(item, p, operation))
                : w.predicates.All(p => Matches(item, p, operation));
        }

        private static bool Matches(object field, string op, object value, bool ignoreCase, bool asText)
        {
            string a = Text(field), b = Text(value);
            StringComparison sc = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            switch (op)
            {
                case "contains": return a.IndexOf(b, sc) >= 0;
                case "startswith": return a.StartsWith(b, sc);
                case "endswith": return a.EndsWith(b, sc);
            }
            int c = asText || field is string ? string.Compare(a, b, sc) : Compare(field, value);
            switch (op)
            {
                case "equal": return c == 0;
                case "notequal": return c != 0;
                case "greaterthan": return c > 0;
                case "greaterthanorequal": return c >= 0;
                case "lessthan": return c < 0;
                case "lessthanorequal": return c <= 0;
            }
            throw new NotSupportedException("Operator " + op);
        }

        // Vergleicht mit dem Typ des Feldes; ein Wert, der sich nicht umwandeln lässt, als Text
        private static int Compare(object field, object value)
        {
            if (field == null || value == null)
                return (field == null ? 0 : 1) - (value == null ? 0 : 1);
            try
            {
                return ((IComparable)field).CompareTo(Convert.ChangeType(value, field.GetType(), CultureInfo.InvariantCulture));
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return string.Compare(Text(field), Text(value), StringComparison.Ordinal);
            }
        }

        private static object Get(object item, string field)
        {
            return item.GetType().GetProperty(field).GetValue(item);
        }

        private static string Text(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
        }
    }
}
