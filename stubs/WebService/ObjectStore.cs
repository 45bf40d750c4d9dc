// Stand-in for the suite's web service: the objects that it serves, seeded from webservice.xml and
// kept in memory, and the queries, criteria and attribute selections that the library sends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SELVANO.SELVANOSuite.AcceleratorTools.SELVANOWebService;

namespace WebService
{
    public class StoredObject
    {
        public string Id;
        public Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, List<string>> Relations = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, XElement> Structured = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, BinaryData> Binaries = new Dictionary<string, BinaryData>(StringComparer.OrdinalIgnoreCase);
        public byte[] Graph;

        public string Value(string name)
        {
            if (string.Equals(name, "id", StringComparison.OrdinalIgnoreCase)) return Id;
            string value;
            if (Values.TryGetValue(name, out value)) return value;
            List<string> ids;
            return Relations.TryGetValue(name, out ids) ? string.Join(",", ids) : null;
        }
    }

    public class ObjectStore
    {
        public readonly Dictionary<string, string> Users = new Dictionary<string, string>();
        private readonly Dictionary<string, StoredObject> objects = new Dictionary<string, StoredObject>();
        private int lastId;

        public ObjectStore(XElement data)
        {
            foreach (XElement user in data.Elements("user")) Users[(string)user.Attribute("name")] = (string)user.Attribute("password");
            foreach (XElement element in data.Elements("object"))
            {
                var stored = new StoredObject { Id = (string)element.Attribute("id") };
                stored.Values["typename"] = (string)element.Attribute("typename");
                stored.Values["name"] = (string)element.Attribute("name");
                foreach (XElement attribute in element.Elements("attribute"))
                {
                    if (attribute.HasElements) stored.Structured[(string)attribute.Attribute("name")] = attribute;
                    else stored.Values[(string)attribute.Attribute("name")] = attribute.Value;
                }
                foreach (XElement relation in element.Elements("relation"))
                    stored.Relations[(string)relation.Attribute("name")] = ((string)relation.Attribute("ids")).Split(',').ToList();
                foreach (XElement binary in element.Elements("binary"))
                    stored.Binaries[(string)binary.Attribute("name")] = new BinaryData { MimeType = (string)binary.Attribute("mimetype"), Content = Convert.FromBase64String(binary.Value) };
                if (element.Element("graph") != null) stored.Graph = Convert.FromBase64String(element.Element("graph").Value);
                objects[stored.Id] = stored;
            }
        }

        public StoredObject Get(string id)
        {
            StoredObject stored;
            if (id == null || !objects.TryGetValue(id, out stored)) throw new ArgumentException("Object \"" + id + "\" was not found");
            return stored;
        }

        public string Create(string namespaceId, string typename, string name, string parentIds, string[][] attributes)
        {
            string id;
            do id = namespaceId + "." + (++lastId + 1000); while (objects.ContainsKey(id));
            var stored = new StoredObject { Id = id };
            stored.Values["typename"] = typename;
            stored.Values["name"] = name;
            stored.Relations["parents"] = (parentIds ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            foreach (string[] pair in attributes ?? new string[0][]) stored.Values[pair[0]] = pair[1];
            objects[id] = stored;
            return id;
        }

        public void Delete(string id)
        {
            objects.Remove(Get(id).Id);
        }

        /// <summary>
        /// "[id,id,...]" followed by zero or more ".relation" steps, then the criteria and the sort.
        /// </summary>
        public ResultSet Query(string query, string criteria, string sortBy, string attributes)
        {
            Match match = Regex.Match(query ?? "", @"^\[([^\]]*)\]((?:\.\w+)*)$");
            if (!match.Success) throw new ArgumentException("Query \"" + query + "\" is not of the form [id,...].relation");
            IEnumerable<StoredObject> found = match.Groups[1].Value.Split(',').Where(objects.ContainsKey).Select(id => objects[id]).Distinct();
            foreach (string relation in match.Groups[2].Value.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                found = found.SelectMany(o => o.Relations.TryGetValue(relation, out var ids) ? ids : new List<string>())
                    .Where(objects.ContainsKey).Select(id => objects[id]).Distinct().ToList();
            }
            if (!string.IsNullOrEmpty(criteria))
            {
                Criteria condition = Criteria.Parse(criteria);
                found = found.Where(condition.Holds);
            }
            if (!string.IsNullOrEmpty(sortBy)) found = found.OrderBy(o => o.Value(sortBy) ?? "", StringComparer.Ordinal);
            List<string> selections = SplitOutsideParentheses(attributes ?? "");
            Element[] results = found.Select(o => (Element)new ResultObject
            {
                Id = o.Id,
                ChildElements = selections.Select(selection => Select(o, selection)).Where(e => e != null).ToArray()
            }).ToArray();
            return new ResultSet { ChildElements = results, TotalResultsReturned = results.Length };
        }

        private static List<string> SplitOutsideParentheses(string text)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ',' && depth == 0 && !quoted))
                {
                    string part = text.Substring(start, i - start).Trim();
                    if (part != "") parts.Add(part);
                    start = i + 1;
                }
                else if (text[i] == '"') quoted = !quoted;
                else if (!quoted && text[i] == '(') depth++;
                else if (!quoted && text[i] == ')') depth--;
            }
            return parts;
        }

        /// <summary>
        /// One requested attribute of an object: name, name(as="x"), related(relation="r") or
        /// values(series="X"); null when the object lacks it.
        /// </summary>
        private static ValueElement Select(StoredObject o, string selection)
        {
            Match match = Regex.Match(selection, @"^(\w+)\s*(?:\((.*)\))?$");
            if (!match.Success) throw new ArgumentException("Attribute \"" + selection + "\" is not understood");
            string name = match.Groups[1].Value;
            var arguments = Regex.Matches(match.Groups[2].Value, @"(\w+)\s*=\s*""([^""]*)""").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value.ToLower(), m => m.Groups[2].Value);
            string elementName = arguments.ContainsKey("as") ? arguments["as"] : name;
            if (arguments.ContainsKey("relation"))
            {
                List<string> ids;
                return new ValueElement { Name = elementName, Value = o.Relations.TryGetValue(arguments["relation"], out ids) ? string.Join(",", ids) : "" };
            }
            XElement structured;
            if (o.Structured.TryGetValue(name, out structured))
            {
                IEnumerable<XElement> children = structured.Elements();
                if (arguments.ContainsKey("series"))
                    children = children.Where(c => (string)c.Attribute("symbol") == arguments["series"] || (string)c.Attribute("id") == arguments["series"]);
                return new ValueElement { Name = elementName, Value = "", ChildElements = children.Select(ToElement).ToArray() };
            }
            string value = o.Value(name);
            return value == null ? null : new ValueElement { Name = elementName, Value = value };
        }

        private static Element ToElement(XElement element)
        {
            return new Element
            {
                Name = element.Name.LocalName,
                Attributes = element.Attributes().Select(a => new ValueElement { Name = a.Name.LocalName, Value = a.Value }).ToArray(),
                ChildElements = element.Elements().Select(ToElement).ToArray()
            };
        }
    }

    /// <summary>
    /// The criteria forms that the library sends: attribute="text", attribute&lt;&gt;"text",
    /// find("text", attribute), lower(x) on either side, AND, OR, NOT and parentheses.
    /// </summary>
    public class Criteria
    {
        private readonly List<string> tokens;
        private int position;
        private Func<StoredObject, bool> condition;

        private Criteria(string text)
        {
            var matches = Regex.Matches(text, @"\s*(""(?:\\.|[^""\\])*""|<>|[=(),]|[\w.]+)").Cast<Match>().ToList();
            if (string.Concat(matches.Select(m => m.Value)).Trim() != text.Trim()) throw new ArgumentException("Criteria \"" + text + "\" is not understood");
            tokens = matches.Select(m => m.Groups[1].Value).ToList();
        }

        public static Criteria Parse(string text)
        {
            var criteria = new Criteria(text);
            criteria.condition = criteria.Or();
            if (criteria.position != criteria.tokens.Count) throw new ArgumentException("Criteria \"" + text + "\" is not understood");
            return criteria;
        }

        public bool Holds(StoredObject o)
        {
            return condition(o);
        }

        private string Peek()
        {
            return position < tokens.Count ? tokens[position] : "";
        }

        private string Next(string expected = null)
        {
            string token = Peek();
            if (token == "" || (expected != null && !string.Equals(token, expected, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("Criteria: \"" + (expected ?? "a value") + "\" expected at \"" + token + "\"");
            position++;
            return token;
        }

        private Func<StoredObject, bool> Or()
        {
            return Chain("OR", And, (first, second) => first || second);
        }

        private Func<StoredObject, bool> And()
        {
            return Chain("AND", Not, (first, second) => first && second);
        }

        /// <summary>
        /// Operands joined by one keyword, combined from left to right.
        /// </summary>
        private Func<StoredObject, bool> Chain(string keyword, Func<Func<StoredObject, bool>> operand, Func<bool, bool, bool> combine)
        {
            Func<StoredObject, bool> left = operand();
            while (string.Equals(Peek(), keyword, StringComparison.OrdinalIgnoreCase))
            {
                Next();
                Func<StoredObject, bool> first = left, second = operand();
                left = o => combine(first(o), second(o));
            }
            return left;
        }

        private Func<StoredObject, bool> Not()
        {
            if (string.Equals(Peek(), "NOT", StringComparison.OrdinalIgnoreCase))
            {
                Next();
                Func<StoredObject, bool> inner = Not();
                return o => !inner(o);
            }
            if (Peek() == "(")
            {
                Next();
                Func<StoredObject, bool> inner = Or();
                Next(")");
                return inner;
            }
            if (string.Equals(Peek(), "find", StringComparison.OrdinalIgnoreCase))
            {
                Next();
                Next("(");
                Func<StoredObject, string> text = Operand();
                Next(",");
                Func<StoredObject, string> within = Operand();
                Next(")");
                return o => (within(o) ?? "").Contains(text(o) ?? "");
            }
            Func<StoredObject, string> left = Operand();
            string comparison = Next();
            Func<StoredObject, string> right = Operand();
            if (comparison == "=") return o => (left(o) ?? "") == (right(o) ?? "");
            if (comparison == "<>") return o => (left(o) ?? "") != (right(o) ?? "");
            throw new ArgumentException("Criteria: unknown comparison \"" + comparison + "\"");
        }

        private Func<StoredObject, string> Operand()
        {
            string token = Next();
            if (token.StartsWith("\""))
            {
                string text = Regex.Replace(token.Substring(1, token.Length - 2), @"\\(.)", "$1");
                return o => text;
            }
            if (string.Equals(token, "lower", StringComparison.OrdinalIgnoreCase) && Peek() == "(")
            {
                Next("(");
                Func<StoredObject, string> inner = Operand();
                Next(")");
                return o => inner(o)?.ToLowerInvariant();
            }
            return o => o.Value(token);
        }
    }
}
