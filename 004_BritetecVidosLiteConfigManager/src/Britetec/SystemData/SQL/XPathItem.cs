/*
 * One step of a system
 * configuration path that the SQL store keeps in tables (system, devices, device[@id], and below a
 * device camera[@id] or tags). TryDecompose splits a path such as
 * "/system/devices/device[@id='3']/camera[@id='1']/name" into these steps; what follows the known
 * steps ("name") is handed back as unknown, or makes the path unparseable when no rest is allowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;

namespace Britetec.SystemData.SQL
{
    internal class XPathItem
    {
        private static readonly Regex s_step = new Regex(@"^\s*([\w.-]+)\s*(?:\[\s*@([\w.-]+)\s*=\s*(?:'([^']*)'|""([^""]*)"")\s*\])?\s*$");

        /// <summary>The steps that may follow each kind of step.</summary>
        private static readonly Dictionary<SCNodeType, SCNodeType[]> s_children = new Dictionary<SCNodeType, SCNodeType[]>
        {
            { SCNodeType.system, new[] { SCNodeType.devices } },
            { SCNodeType.devices, new[] { SCNodeType.device } },
            { SCNodeType.device, new[] { SCNodeType.camera, SCNodeType.tags } },
        };

        public SCNodeType Node { get; private set; }
        public string ID { get; private set; }

        public static bool TryDecompose(string path, out IEnumerable<XPathItem> items)
        {
            return TryDecompose(path, out items, out string unknown, false);
        }

        public static bool TryDecompose(string path, out IEnumerable<XPathItem> items, out string unknown, bool allowUnknown)
        {
            List<XPathItem> list = new List<XPathItem>();
            items = list;
            unknown = null;
            if (String.IsNullOrEmpty(path)) return false;
            string[] steps = SplitSteps(path.Trim().TrimStart('/'));
            for (int i = 0; i < steps.Length; i++)
            {
                XPathItem item = Parse(steps[i], list.Count == 0 ? new[] { SCNodeType.system } : s_children.TryGetValue(list.Last().Node, out SCNodeType[] next) ? next : new SCNodeType[0]);
                if (item == null)
                {
                    if (!allowUnknown || list.Count == 0) return false;
                    unknown = String.Join("/", steps.Skip(i));
                    return true;
                }
                list.Add(item);
            }
            return list.Count > 0;
        }

        private static XPathItem Parse(string step, SCNodeType[] allowed)
        {
            Match m = s_step.Match(step);
            if (!m.Success) return null;
            foreach (SCNodeType type in allowed)
            {
                if (SCUtils.NodeNamesByTypes[type] != m.Groups[1].Value) continue;
                string id = m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Success ? m.Groups[4].Value : null;
                string idName;
                // A condition on another attribute than the kind's ID attribute is not a step the tables know.
                if (m.Groups[2].Success && (!SCUtils.IDAttributes.TryGetValue(type, out idName) || idName != m.Groups[2].Value)) return null;
                return new XPathItem() { Node = type, ID = id };
            }
            return null;
        }

        private static string[] SplitSteps(string path)
        {
            List<string> steps = new List<string>();
            int depth = 0, start = 0;
            for (int i = 0; i <= path.Length; i++)
            {
                char c = i < path.Length ? path[i] : '/';
                if (c == '[') depth++;
                else if (c == ']') depth--;
                else if (c == '/' && depth == 0)
                {
                    steps.Add(path.Substring(start, i - start));
                    start = i + 1;
                }
            }
            return steps.ToArray();
        }
    }
}
