// Stand-in for the WMI service behind System.Management, which Mono does not provide. It answers
// WQL queries from one repository file in MOF's instance form, named by WMI_REPOSITORY.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        public ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        // A property the instance does not set reads as null.
        public object this[string propertyName]
        {
            // A name the class does not define also reads as null here, while System.Management
            // throws a ManagementException for it.
            get { return properties.TryGetValue(propertyName, out var value) ? value : null; }
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private const string MofString = @"""(?:[^""\\]|\\.)*""";
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // Only SELECT and FROM, with optional WHERE conditions of = or <> joined by AND, are
            // accepted. WQL also allows OR, LIKE and ordered comparisons, which this stub rejects
            // as an invalid query.
            var query = Regex.Match(queryString, @"^\s*SELECT\s+(\*|\w+(?:\s*,\s*\w+)*)\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Conditions are joined by AND outside quoted strings.
            var conditions = !query.Groups[3].Success ? new Match[0] : Regex.Split(query.Groups[3].Value, @"\s+AND\s+(?=(?:[^']*'[^']*')*[^']*$)", RegexOptions.IgnoreCase)
                                                                           .Select(condition => Regex.Match(condition, @"^(\w+)\s*(=|<>)\s*('[^']*'|\w+)$"))
                                                                           .ToArray();
            if (!query.Success || conditions.Any(condition => !condition.Success))
            {
                throw new ManagementException($"Invalid query: {queryString}");
            }

            var repository = Environment.GetEnvironmentVariable("WMI_REPOSITORY");
            if (repository == null || !File.Exists(repository))
            {
                throw new ManagementException($"WMI repository not found: {repository}");
            }

            var selected = query.Groups[1].Value.Split(',').Select(name => name.Trim()).ToList();
            var results = new ManagementObjectCollection();
            foreach (Match instance in Regex.Matches(File.ReadAllText(repository), $@"instance\s+of\s+(\w+)\s*\{{((?:{MofString}|[^""}}])*)\}}\s*;"))
            {
                if (!instance.Groups[1].Value.Equals(query.Groups[2].Value, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (Match property in Regex.Matches(instance.Groups[2].Value, $@"(\w+)\s*=\s*({MofString}|\w+)\s*;"))
                {
                    properties[property.Groups[1].Value] = ParseValue(property.Groups[2].Value);
                }

                var instanceObject = new ManagementObject(properties);
                if (conditions.All(condition => IsEqual(instanceObject[condition.Groups[1].Value], ParseValue(condition.Groups[3].Value)) == (condition.Groups[2].Value == "=")))
                {
                    results.Add(selected[0] == "*" ? instanceObject : new ManagementObject(properties.Where(property => selected.Contains(property.Key, StringComparer.OrdinalIgnoreCase))
                                                                                                    .ToDictionary(property => property.Key, property => property.Value, StringComparer.OrdinalIgnoreCase)));
                }
            }

            return results;
        }

        public void Dispose()
        {
        }

        // Quoted strings (with backslash escapes), TRUE, FALSE, NULL and unsigned integers.
        private static object ParseValue(string token)
        {
            if (token[0] == '"' || token[0] == '\'')
            {
                return Regex.Replace(token.Substring(1, token.Length - 2), @"\\(.)", "$1");
            }

            switch (token.ToUpperInvariant())
            {
                case "TRUE":
                    return true;
                case "FALSE":
                    return false;
                case "NULL":
                    return null;
            }

            // Every bare number becomes a uint, while WMI types each value by its property's CIM
            // type.
            if (uint.TryParse(token, out var number))
            {
                return number;
            }

            throw new ManagementException($"Invalid value: {token}");
        }

        // Strings compare case-insensitively, as WQL does; NULL equals only a missing value.
        private static bool IsEqual(object value, object literal)
        {
            if (value == null || literal == null)
            {
                return value == literal;
            }

            if (value is string || literal is string)
            {
                return string.Equals(value.ToString(), literal.ToString(), StringComparison.OrdinalIgnoreCase);
            }

            return Convert.ToDecimal(value) == Convert.ToDecimal(literal);
        }
    }
}
