/*
 * Drives a group of dynamic controls from a device's OpenAPI description and its JSON REST
 * endpoints. LoadValues first requests an entry document from each device. Once all answers
 * arrive, OnValuesLoaded reads each document's GET/200 JSON schemas into control attributes and
 * then requests every endpoint path derived from the registered control keys. The second round
 * stores each endpoint's parsed JSON per device, and InitGUI pushes leaf values into the controls
 * whose keys start with that endpoint. SaveValues rebuilds a JSON body per endpoint from the PUT
 * or POST request schema, mixing control values with the loaded data, and sends it only when a
 * control under that endpoint was edited. The shared state is the per-device value collection, the
 * endpoint path set and the load stage; LoadValues sets these up, so it must run before the other
 * stages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.OpenApi;
using Microsoft.OpenApi.Any;
using Microsoft.OpenApi.Expressions;
using Microsoft.OpenApi.Interfaces;
using Microsoft.OpenApi.Models;
using Microsoft.OpenApi.Readers;
using Microsoft.OpenApi.Validations;
using Microsoft.OpenApi.Writers;
using System.Text.Json.Nodes;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using System.Net.Http;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.API;
using Britetec.VidosLite.ConfigManager.Logging;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// The manager's own control is a placeholder object; editing happens in registered slave
    /// controls. Their keys are an endpoint path, a slash, then a dot-separated property path, such
    /// as "/audio/settings/level.max".
    /// </summary>
    public class CmOpenApi : DynControlManager<object>
    {
        #region enum

        /// <summary>
        /// Tells AddValue how to route a download: either the OpenAPI entry document or one
        /// endpoint's JSON values.
        /// </summary>
        public enum ValueRequestTypeEn
        {
            EntryDocument,
            Values
        }

        /// <summary>
        /// Marks which download round is running. OnValuesLoaded switches on it to pick the next
        /// step, and None means no round is pending.
        /// </summary>
        public enum LoadStageEn
        {
            LoadApiDocument,
            LoadValues,
            None
        }

        /// <summary>
        /// Node kinds in the JCNode tree that SaveValues renders to JSON; this file builds Root,
        /// Collection and KeyValuePair nodes.
        /// </summary>
        public enum JCNodeTypeEn
        {
            None,
            Root,
            Array,
            Value,
            KeyValuePair,
            Collection
        }

        /// <summary>
        /// Selects how ToJsonString writes a leaf: Boolean and Integer unquoted, String quoted.
        /// </summary>
        public enum JCValueTypeEn
        {
            None,
            Boolean,
            Integer,
            String,
            Enum,
            Object,
            Collection
        }

        #endregion

        #region Class

        /// <summary>
        /// Holds one ValueCollection per device, fetched through CreateAddValueCollection. It also
        /// holds the ChangedControls list shared by all devices, which OnValueChanged fills and
        /// CreateJCNodeTree checks.
        /// </summary>
        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
            public DeviceValueCollection() { }
        }

        public class ValueCollection : ValueCollectionBase
        {
            /// <summary>
            /// Parsed OpenAPI description for the device. It stays null until SetEntryDocument
            /// succeeds, and EvaluateApiDocument skips devices where it or its Paths is null.
            /// </summary>
            public OpenApiDocument? OpenApiDocument { get; set; }
            /// <summary>
            /// Parsed JSON per endpoint path, e.g. "/audio/settings". ParseValues keeps only the
            /// first response per key, and InitGUI, Get and SaveValues read from it.
            /// </summary>
            public Dictionary<string, JsonNode?> DataDocument { get; set; } = new Dictionary<string, JsonNode?>();
        }

        /// <summary>
        /// Travels with each download request through GetValueOptions, and AddValue expects it back
        /// as the ValueOptions tag to route the answer. Endpoint stays empty for the entry document
        /// request.
        /// </summary>
        public class ValueRequestInfo
        {
            public ValueRequestTypeEn ValueRequestType;
            public string Endpoint = "";

            public ValueRequestInfo(ValueRequestTypeEn valueRequestType)
            {
                ValueRequestType = valueRequestType;
            }

            public ValueRequestInfo(ValueRequestTypeEn valueRequestType, string endpoint)
            {
                ValueRequestType = valueRequestType;
                Endpoint = endpoint;
            }
        }

        /// <summary>
        /// Small tree that renders a JSON text for SaveValues.
        /// </summary>
        public class JCNode
        {
            public JCNodeTypeEn NodeType;
            public JCValueTypeEn ValueType;
            public string Name { get; set; } = "";
            /// <summary>
            /// Holds child JCNodes for Root, Collection and Array nodes, and the raw value at index
            /// 0 for leaf nodes. It is typed as object so both fit, and the render loops skip
            /// entries that are not JCNode.
            /// </summary>
            public List<object> Items { get; set; } = new List<object>();

            public JCNode(JCNodeTypeEn type) { NodeType = type; }
            public JCNode(JCNodeTypeEn type, string name) { NodeType = type; Name = name; }


            /// <summary>
            /// Renders recursively by node type; Root writes braces around the rendering of
            /// Items[0]. Example: a Root whose first item is a Collection "level" holding an
            /// Integer KeyValuePair "max" with item "5" yields {"level": {"max": 5}}.
            /// </summary>
            public string ToJsonString()
            {
                StringBuilder sb = new StringBuilder();
                int cnt = 0;

                switch (NodeType)
                {
                    case JCNodeTypeEn.Root:
                        sb.Append("{");

                        if (Items.Count > 0)
                        {
                            object? node = Items.ElementAt(0);

                            if (node?.GetType() == typeof(JCNode))
                            {
                                sb.Append(((JCNode)node).ToJsonString());
                            }
                        }
                        sb.Append("}");
                        break;

                    case JCNodeTypeEn.Array:
                        // Renders as a named JSON array. Only Value and Collection children are
                        // written, and a comma is added before each one after the first.
                        sb.Append($"\"{Name}\": [");

                        cnt = 0;
                        foreach (object item in Items)
                        {
                            if (item.GetType() != typeof(JCNode))
                                continue;

                            JCNode node = (JCNode)item;

                            switch (node.NodeType)
                            {
                                case JCNodeTypeEn.Value:
                                    if (cnt > 0)
                                        sb.Append(",");

                                    sb.Append(node.ToJsonString());
                                    cnt++;
                                    break;

                                case JCNodeTypeEn.Collection:
                                    if (cnt > 0)
                                        sb.Append(",");

                                    sb.Append(node.ToJsonString());
                                    cnt++;
                                    break;
                            }
                        }

                        sb.Append(']');
                        break;

                    // A Value node writes Items[0] in the form set by ValueType. Boolean text is
                    // lowered, so "True" becomes true.
                    case JCNodeTypeEn.Value:
                        cnt = 0;
                        foreach (object item in Items)
                        {
                            switch (ValueType)
                            {
                                case JCValueTypeEn.Boolean:
                                    sb.Append(GetValue(Items, 0).ToLower());
                                    break;

                                case JCValueTypeEn.Integer:
                                    sb.Append(GetValue(Items, 0));
                                    break;

                                case JCValueTypeEn.String:
                                    sb.Append($"\"{Items[0]}\"");
                                    break;
                            }
                        }
                        break;

                    // Boolean text is lowered because bool.ToString gives "True" and JSON needs
                    // the literal true.
                    case JCNodeTypeEn.KeyValuePair:
                        switch (ValueType)
                        {
                            case JCValueTypeEn.Boolean:
                                sb.Append($"\"{Name}\": {GetValue(Items, 0).ToLower()}");
                                break;

                            case JCValueTypeEn.Integer:
                                sb.Append($"\"{Name}\": {GetValue(Items, 0)}");
                                break;

                            case JCValueTypeEn.String:
                                sb.Append($"\"{Name}\": \"{Items[0]}\"");
                                break;
                        }
                        break;

                    case JCNodeTypeEn.Collection:
                        // An empty Name gives a bare object; a named one becomes an object member.
                        if (!string.IsNullOrEmpty(Name))
                        {
                            sb.Append($"\"{Name}\": ");
                        }

                        sb.Append('{');
                        cnt = 0;

                        foreach (object item in Items)
                        {
                            if (item.GetType() != typeof(JCNode))
                                continue;

                            JCNode node = (JCNode)item;

                            // cnt counts the children already written, so commas go only between
                            // them.
                            if (cnt > 0)
                                sb.Append(",");

                            sb.Append(node.ToJsonString());
                            cnt++;
                        }

                        sb.Append('}');
                        break;
                }

                return sb.ToString();
            }

            /// <summary>
            /// Returns the item's text. It returns an empty string when the item is null or when
            /// ElementAt throws for an index out of range.
            /// </summary>
            private string GetValue(List<object> items, int index)
            {
                try
                {
                    object? val = items.ElementAt(index);
                    return (val != null) ? $"{val}" : "";
                }
                catch
                {
                    return "";
                }
            }
        }

        #endregion


        // Static
        private static ClassInfo? m_classInfo;

        // Public variables
        public string m_apiRootPath { get; set; } = "";
        /// <summary>
        /// Distinct endpoint paths taken from the control keys in LoadValues, using the part before
        /// the last slash. Both request rounds, the schema evaluation and saving iterate over it.
        /// </summary>
        public HashSet<string> m_endpointPaths { get; set; } = new HashSet<string>();
        /// <summary>
        /// Set from the entryDocument attribute; here it is only used in error messages.
        /// </summary>
        public string m_entryDocument { get; set; } = "";

        // Private variables
        private CmOpenApi.DeviceValueCollection m_deviceValueCollection = new CmOpenApi.DeviceValueCollection();
        /// <summary>
        /// Set by LoadValues and LoadValuesS1, and reset to None after the values round.
        /// </summary>
        private LoadStageEn m_loadStage = LoadStageEn.None;

        /// <summary>
        /// Devices of the parent resource view, captured by LoadValues. Every other stage iterates
        /// this list, so LoadValues must run first.
        /// </summary>
        private List<IDevice> m_devices;

        // Methods
        public CmOpenApi()
        {
            // The manager has no visible control of its own, so a plain object fills m_control.
            m_control = new object();
        }

        /// <summary>
        /// Marks the manager changed and records the edited value under the control's target with
        /// index 0. CreateJCNodeTree later looks for that entry to decide whether an endpoint needs
        /// saving. A script bound to OnGuiAction then runs.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);

            SetValueChanged();

            string resource = ControlManagerTools.GetTarget(iDynControl.Info.ID);

            this.m_deviceValueCollection.ChangedControls.Add(0, resource, iDynControl.ValueString);

            // Wenn ein ScriptObject definiert ist dann wird es ausgeführt.
            if (iDynControl.Info.CsSrc != null && iDynControl.Info.CsSrc.ContainsKey(Methods.OnGuiAction))
            {
                iDynControl.ExecuteScript(Methods.OnGuiAction);
            }

        }

        /// <summary>
        /// Returns the lazily built static ClassInfo shared by all instances.
        /// </summary>
        public override ClassInfo? ClassInfo { get { return GetClassInfo(); } }

        /// <summary>
        /// Reads the apiRootPath and entryDocument attributes and ignores other keys. LoadValues
        /// calls it before any request goes out, so m_apiRootPath is set before LoadValuesS1 builds
        /// URLs.
        /// </summary>
        public void ParseAttributes(Attributes attributes)
        {
            foreach (KeyValuePair<string, string> kvp in attributes)
            {
                switch (kvp.Key)
                {
                    case "apiRootPath":
                        this.m_apiRootPath = kvp.Value;
                        break;

                    case "entryDocument":
                        this.m_entryDocument = kvp.Value;
                        break;
                }
            }
        }

        /// <summary>
        /// Handles one endpoint's answer. Empty text is dropped; otherwise the text is parsed with
        /// JsonNode.Parse and stored under the endpoint path. A second answer for the same path is
        /// ignored, and a parse error becomes an error message instead of an exception.
        /// </summary>
        private void ParseValues(IDevice device, object? val, ValueRequestInfo vri)
        {
            string strVal = val!.ToString()!;

            if (string.IsNullOrEmpty(strVal))
                return;

            CmOpenApi.ValueCollection vc = this.m_deviceValueCollection.CreateAddValueCollection(device);

            try
            {
                if (!vc.DataDocument.ContainsKey(vri.Endpoint))
                {
                    vc.DataDocument.Add(vri.Endpoint, JsonNode.Parse(strVal));
                }
            }
            catch (Exception ex)
            {
                AddErrorMessage(string.Format(tr("Error parse response of endpoint '{0}': {1} "), vri.Endpoint, ex.Message));
            }
        }

        /// <summary>
        /// Runs after the entry documents arrive. For each device it walks the document paths that
        /// match a registered endpoint. When a path has a GET operation with a 200 response and an
        /// application/json schema, it copies schema details onto the controls.
        /// </summary>
        private void EvaluateApiDocument()
        {
            // OnValuesLoaded --> EvaluateApiDocument
            foreach (IDevice device in m_devices)
            {
                CmOpenApi.ValueCollection currVC = this.m_deviceValueCollection.CreateAddValueCollection(device);

                if (currVC.OpenApiDocument == null || currVC.OpenApiDocument.Paths == null)
                    continue;

                foreach (KeyValuePair<string, OpenApiPathItem> kvp in currVC.OpenApiDocument.Paths)
                {
                    if (m_endpointPaths.Contains(kvp.Key))
                    {
                        if (kvp.Value.Operations.TryGetValue(OperationType.Get, out OpenApiOperation? o))
                        {
                            if (o.Responses.TryGetValue("200", out OpenApiResponse? r))
                            {
                                if (r.Content.TryGetValue("application/json", out OpenApiMediaType? m))
                                {
                                    // The trailing slash lines the built IDs up with the control
                                    // keys: for example, "/audio/settings/" plus "level.max".
                                    SetControlAttributes(m.Schema, kvp.Key + "/", "");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the controls after the values round. Resetting first drops values from an earlier
        /// load. Each device then adds its own value, so with several devices a control receives
        /// one value per device.
        /// </summary>
        private void InitGUI()
        {
            // the values loaded before (a reload) give way to the devices' values
            foreach (IDynControl control in m_registeredControlsByKey.Values)
            {
                control.Reset();
            }

            foreach (IDevice device in m_devices)
            {
                CmOpenApi.ValueCollection currVC = this.m_deviceValueCollection.CreateAddValueCollection(device);

                foreach (string endpointPath in m_endpointPaths)
                {
                    if (!currVC.DataDocument.TryGetValue(endpointPath, out JsonNode? jsonNode) || jsonNode == null)
                        continue;

                    foreach (KeyValuePair<string, IDynControl> kvp in m_registeredControlsByKey)
                    {       
                        // Only controls whose key begins with this endpoint path read from its
                        // JSON document.
                        if (kvp.Key.StartsWith(endpointPath))
                        {
                            SetControlValue(endpointPath, kvp.Key, jsonNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a control's property path inside an endpoint's JSON. The leading slash is
        /// dropped and dots split the levels, so "/level.max" becomes ["level","max"] and selects
        /// jsonNode["level"]["max"].
        /// </summary>
        private bool GetJsonNode(string cid, JsonNode jsonNode, out string errorMsg, out JsonNode? retElement)
        {
            // Start counting the list at index 0
            string[] cids = cid.TrimStart('/').Split('.');

            errorMsg = string.Empty;
            retElement = null;

            return GetJsonNode(cids, 0, jsonNode, ref errorMsg, ref retElement);
        }

        /// <summary>
        /// Walks one level per call. A missing member sets errorMsg to the path up to that level,
        /// e.g. "Node '/level/max' not found". An exception, such as indexing by name into a node
        /// that is not a JSON object, is caught and its message returned.
        /// </summary>
        private bool GetJsonNode(string[] path, int index, JsonNode jsonNode, ref string errorMsg, ref JsonNode? retElement)
        {
            bool retVal;

            try
            {
                JsonNode? jsonNodeChild = jsonNode[path[index]];

                if (jsonNodeChild != null)
                {
                    if (index + 1 == path.Length)
                    {
                        retElement = jsonNodeChild;
                        retVal = true;
                    }
                    else
                    {
                        retVal = GetJsonNode(path, index + 1, jsonNodeChild, ref errorMsg, ref retElement);
                    }
                }
                else
                {
                    StringBuilder sb = new StringBuilder();

                    for (int i = 0; i <= index; i++)
                    {
                        sb.Append("/" + path[i]);
                    }
                    errorMsg = string.Format(tr("Node '{0}' not found"), sb.ToString());
                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Returns true with the node's text: a string value comes without quotes, and an object or
        /// array comes as JSON text. On failure retVal stays empty and errorMsg carries the reason.
        /// </summary>
        private bool GetJsonNodeValueString(string cid, JsonNode jsonNode, out string retVal, out string errorMsg)
        {
            retVal = string.Empty;
            errorMsg = string.Empty;

            if (GetJsonNode(cid, jsonNode, out string errMsg, out JsonNode? jsonNodeElement))
                retVal = jsonNodeElement!.ToString();
            else
                errorMsg = errMsg;

            return (string.IsNullOrEmpty(errorMsg)) ? true : false;
        }

        /// <summary>
        /// Handles the entry document answer. The answer text must be non-empty; the OpenAPI
        /// document is then read from the stream that API.TryGetApi returns for API.AudioAI and
        /// stored on the device's collection. A parse exception or a missing stream becomes an
        /// error message naming m_entryDocument.
        /// </summary>
        private void SetEntryDocument(IDevice device, string path, object? val)
        {
            if (string.IsNullOrEmpty(path) || val == null)
                return;

            string strVal = val.ToString()!;

            if (string.IsNullOrEmpty(strVal))
                return;

            CmOpenApi.ValueCollection currVC = this.m_deviceValueCollection.CreateAddValueCollection(device);

            if (API.API.TryGetApi(API.API.AudioAI, out Stream? apiStream))
            {
                using StreamReader sr = new StreamReader(apiStream);

                try
                {
                    OpenApiStreamReader reader = new OpenApiStreamReader();

                    currVC.OpenApiDocument = reader.Read(sr.BaseStream, out OpenApiDiagnostic diagnostic);
                    return;
                }
                catch (Exception ex)
                {
                    AddErrorMessage(string.Format(tr("Error parse entry document '{0}': {1}"), m_entryDocument, ex.Message));
                }
            }
            else
            {
                AddErrorMessage(string.Format(tr("Error parse entry document '{0}': {1}"), m_entryDocument, new System.IO.FileNotFoundException().Message));
            }

        }

        /// <summary>
        /// Copies schema details onto matching controls: description to labelText, minimum to
        /// minval, maximum to maxval, and string enum values to a valuemap. Objects with properties
        /// recurse with a dotted path, so endpointPath "/audio/settings/", object "level" and leaf
        /// "max" give the control ID "/audio/settings/level.max". Leaves without a matching slave
        /// control are skipped.
        /// </summary>
        private void SetControlAttributes(OpenApiSchema schema, string endpointPath, string path)
        {
            foreach (KeyValuePair<string, OpenApiSchema> kvp in schema.Properties)
            {
                if (kvp.Value.Properties.Count > 0)
                {
                    if (path.Length > 0)
                        path += ".";

                    SetControlAttributes(kvp.Value, endpointPath, (path + kvp.Key));
                }
                else
                {
                    if (!path.EndsWith("."))
                        path += ".";

                    string controlID = $"{endpointPath + path}{kvp.Key}";

                    if (SlaveExists(controlID))
                    {
                        IDynControl? control = GetSlave(controlID);


                        if (!string.IsNullOrEmpty(kvp.Value.Description))
                        {
                            control!.SetAttribute("labelText", kvp.Value.Description);
                        }

                        if (kvp.Value.Minimum != null)
                        {
                            control!.SetAttribute("minval", kvp.Value.Minimum.ToString()!);
                        }

                        if (kvp.Value.Maximum != null)
                        {
                            control!.SetAttribute("maxval", kvp.Value.Maximum.ToString()!);
                        }

                        if (kvp.Value.Enum != null)
                        {
                            // Each string enum value becomes an entry whose label starts with a
                            // capital, e.g. "auto" shows as "Auto" and stores "auto". Non-string
                            // values are skipped, and no valuemap is set when none remain.
                            ValueMapCreator vmc = new ValueMapCreator();

                            foreach (IOpenApiAny any in kvp.Value.Enum)
                            {
                                if (any.GetType() == typeof(OpenApiString))
                                {
                                    OpenApiString anyString = (OpenApiString)any;
                                    vmc.Add(StringTools.FirstCharToUpper(anyString.Value), anyString.Value);
                                }
                            }

                            if (vmc.Items.Count > 0)
                            {
                                control!.SetAttribute("valuemap", vmc.Create());
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the endpoint prefix from the control key to leave the property path. The control
        /// then receives the value, or the lookup error as a message.
        /// </summary>
        private void SetControlValue(string endpointPath, string cid, JsonNode jsonNode)
        {
            IDynControl control = GetSlave(cid)!;

            if (GetJsonNodeValueString(cid.Replace(endpointPath, ""), jsonNode, out string retVal, out string errorMsg))
            {
                control.AddValue("", retVal);
            }
            else
            {
                control.AddErrorMessage(errorMsg);
            }
        }

        /// <summary>
        /// Writes val into the node at the dotted path. It returns false with the reason when the
        /// path cannot be resolved or val fails to parse.
        /// </summary>
        private bool SetJsonNodeValueString(string cid, JsonNode jsonNode, string val, out string errorMsg)
        {
            errorMsg = string.Empty;

            if (!SetJsonNode(cid, jsonNode, out string errMsg, val))
                errorMsg = errMsg;

            return (string.IsNullOrEmpty(errorMsg)) ? true : false;
        }

        /// <summary>
        /// Splits the path exactly as GetJsonNode does, so reads and writes address the same nodes.
        /// </summary>
        private bool SetJsonNode(string cid, JsonNode jsonNode, out string errorMsg, string val)
        {
            // Start counting the list at index 0
            string[] cids = cid.TrimStart('/').Split('.');

            errorMsg = string.Empty;

            return SetJsonNode(cids, 0, jsonNode, ref errorMsg, val);
        }

        /// <summary>
        /// The target member must already exist. val is parsed as JSON text, so a string needs its
        /// quotes ("\"abc\""), while "5" or "true" becomes a number or a boolean. Parse failures
        /// land in the catch and return false.
        /// </summary>
        private bool SetJsonNode(string[] path, int index, JsonNode jsonNode, ref string errorMsg, string val)
        {
            bool retVal;

            try
            {
                JsonNode? jsonNodeChild = jsonNode[path[index]];

                if (jsonNodeChild != null)
                {
                    if (index + 1 == path.Length)
                    {
                        jsonNode[path[index]] = JsonNode.Parse(val);
                        retVal = true;
                    }
                    else
                    {
                        retVal = SetJsonNode(path, index + 1, jsonNodeChild, ref errorMsg, val);
                    }
                }
                else
                {
                    StringBuilder sb = new StringBuilder();

                    for (int i = 0; i <= index; i++)
                    {
                        sb.Append("/" + path[i]);
                    }
                    errorMsg = string.Format(tr("Node '{0}' not found"), sb.ToString());
                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Builds the request body for one endpoint from its request schema. changed starts false
        /// and becomes true when any control under the endpoint has a ChangedControls entry. The
        /// slash appended to endpointPath matches the control key layout.
        /// </summary>
        private string CreateJsonText(OpenApiSchema schema, string endpointPath, JsonNode dataNode, ref bool changed)
        {
            changed = false;
            JCNode root = new JCNode(JCNodeTypeEn.Root);

            CreateJCNodeTree(schema, ref root, endpointPath + "/", "", dataNode, ref changed);

            return root.ToJsonString();
        }

        /// <summary>
        /// Mirrors the schema as a JCNode tree: nested objects reuse a Collection of the same name
        /// in the parent or add one, and each leaf becomes a KeyValuePair. A leaf takes its value
        /// from the matching control when one exists, otherwise from the loaded JSON, so members
        /// without a control are sent back with their device value.
        /// </summary>
        private void CreateJCNodeTree(OpenApiSchema schema, ref JCNode nodeParent, string endpointPath, string path, JsonNode dataNode, ref bool changed)
        {
            foreach (KeyValuePair<string, OpenApiSchema> kvp in schema.Properties)
            {
                if (kvp.Value.Properties.Count > 0)
                {
                    if (path.Length > 0)
                        path += ".";

                    JCNode? node = null;

                    // Searching the parent first keeps one Collection per object name.
                    foreach (Object item in nodeParent.Items)
                    {
                        if (item.GetType() == typeof(JCNode))
                        {
                            JCNode innerItem = (JCNode)item;

                            if (innerItem.Name == kvp.Key)
                            {
                                node = innerItem;
                                break;
                            }
                        }
                    }

                    if (node == null)
                    {
                        node = new JCNode(JCNodeTypeEn.Collection, kvp.Key);
                        nodeParent.Items.Add(node);
                    }

                    CreateJCNodeTree(kvp.Value, ref node, endpointPath, path + kvp.Key, dataNode, ref changed);
                }
                else
                {
                    if (!path.EndsWith("."))
                        path += ".";

                    string controlID = $"{endpointPath + path}{kvp.Key}";

                    JCNode kv = new JCNode(JCNodeTypeEn.KeyValuePair, kvp.Key);
                    nodeParent.Items.Add(kv);

                    string retVal = "";

                    if (SlaveExists(controlID))
                    {
                        IDynControl control = GetSlave(controlID)!;

                        // In case of multiple values don't change anything
                        if (!control.MultipleValue)
                        {
                            retVal = control.ValueString;
                        }

                        // The lookup key is the control ID plus "+++0", matching the index 0 that
                        // OnValueChanged records. One edited leaf is enough to mark the whole
                        // endpoint for sending.
                        if (m_deviceValueCollection.ChangedControls.ContainsKey($"{controlID}+++0"))
                        {
                            changed = true;
                        }
                    }
                    else
                    {
                        // Without a control, the current device value is copied. A lookup failure
                        // is only logged and leaves the value empty.
                        if (GetJsonNodeValueString(controlID.Replace(endpointPath, ""), dataNode, out string val, out string err))
                        {
                            retVal = val;
                        }
                        else
                        {
                            CmLog.Log(LoggingType.DynControl, err);
                        }
                    }

                    // Only the string, integer and boolean schema types store a value and set
                    // ValueType; any other type leaves the KeyValuePair with ValueType None.
                    switch (kvp.Value.Type)
                    {
                        case "string":
                            kv.ValueType = JCValueTypeEn.String;
                            kv.Items.Add(retVal);
                            break;

                        case "integer":
                            kv.ValueType = JCValueTypeEn.Integer;
                            kv.Items.Add(retVal);
                            break;

                        case "boolean":
                            kv.ValueType = JCValueTypeEn.Boolean;
                            // Lowercasing turns a control's "True" into the JSON literal true.
                            kv.Items.Add(retVal.ToLower());
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the answer to one save request on the Info.Sync context. An error adds the
        /// response message, or a generic one when that is empty. In every case SavedCount rises
        /// and CheckSaveStatus runs, matching each request counted in SaveValues.
        /// </summary>
        private void OnResponse(AdvHttpClientResponse r)
        {
            System.Action send = () =>
            {
                // Check the response and show a message if it is needed
                if (r.Error)
                {
                    if (!string.IsNullOrEmpty(r.ErrorMessage))
                        AddErrorMessage(r.ErrorMessage);
                    else
                        AddErrorMessage("Error save value.");
                }

                SavedCount++;
                CheckSaveStatus();
            };

            Info.Sync.BeginInvoke(send, null);
        }

        // Static Methods
        public static IDynControl CreateDynControl(Attributes a)
        {
            // The attributes are not used here; LoadValues reads them from Info.ConfigXmlNode.
            return new CmOpenApi();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmOpenApi();
        }

        /// <summary>
        /// Built once and cached in the static field. Both the desktop and the web factory point to
        /// CreateDynControl, and CoverGroupOnError is set as the class property.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("CmOpenApi");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        /// <summary>
        /// Reads a value by key across all devices. The text after the last slash is looked up as
        /// the dotted path inside the document stored under the text before it, e.g.
        /// "/audio/settings/level.max" reads "level.max" from "/audio/settings". Each device's
        /// value goes into a StringValueContainer, which yields "__MULTIPLE__" when it reports
        /// multiple values. A failed lookup on any device falls back to base.Get.
        /// </summary>
        public override object? Get(string key)
        {
            StringValueContainer strValContainer = new StringValueContainer();

            string cid = key;
            string endpointPath = key;
            string id = key;

            int index = cid.LastIndexOf('/');
            if (index != -1)
            {
                endpointPath = cid.Substring(index + 1);
                id = cid.Substring(0, index);
            }

            foreach (IDevice device in m_devices)
            {
                CmOpenApi.ValueCollection vc = this.m_deviceValueCollection.CreateAddValueCollection(device);

                if (vc.DataDocument.TryGetValue(id, out JsonNode? jsonNode))
                {
                    if (GetJsonNodeValueString(endpointPath, jsonNode!, out string retVal, out string errorMsg))
                    {
                        strValContainer.Value = retVal;
                    }
                    else
                    {
                        return base.Get(key);
                    }
                }
            }

            if (strValContainer.MultipleValue)
                return "__MULTIPLE__";
            else
                return strValContainer.Value;
        }

        /// <summary>
        /// First round. It returns at once when the view has no device list. Otherwise it resets
        /// the stored data, captures the devices, collects endpoint paths from the control keys and
        /// sends one entry document request per device. Each request raises m_requestCount between
        /// BeginLoad and EndLoad, and the answers come back through AddValue.
        /// </summary>
        public override void LoadValues()
        {
            if (Info.IDynParentControl!.IResourceView.Targets.Devices == null)
                return;

            Reset();

            m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();

            m_loadStage = LoadStageEn.LoadApiDocument;
            BeginLoad();

            ParseAttributes(Info.ConfigXmlNode.Attributes);


            // Get all endpoint paths for later usage
            foreach (KeyValuePair<string, IDynControl> kvp in m_registeredControlsByKey)
            {
                int index = kvp.Key.LastIndexOf('/');

                if (index != -1)
                {
                    // For "/audio/settings/level.max" this adds "/audio/settings"; keys without a
                    // slash add nothing.
                    m_endpointPaths.Add(kvp.Key.Substring(0, index));
                }
            }


            foreach (IDevice device in m_devices)
            {
                CmOpenApi.ValueCollection vc = this.m_deviceValueCollection.CreateAddValueCollection(device);

                m_requestCount++;
                // The EntryDocument tag makes AddValue hand this answer to SetEntryDocument.
                device.HttpDownloadStringAsync(new DeviceValueRequest("/js/photos.json", GetValueOptions(new ValueRequestInfo(ValueRequestTypeEn.EntryDocument))));
            }

            EndLoad();
        }

        /// <summary>
        /// Second round, started from OnValuesLoaded. It sends one request per device and endpoint
        /// to m_apiRootPath plus the endpoint, each tagged with its endpoint so ParseValues stores
        /// the answer under that path.
        /// </summary>
        void LoadValuesS1()
        {
            m_loadStage = LoadStageEn.LoadValues;
            BeginLoad();

            foreach (IDevice device in m_devices)
            {
                CmOpenApi.ValueCollection vc = this.m_deviceValueCollection.CreateAddValueCollection(device);

                foreach (string endpoint in this.m_endpointPaths)
                {
                    m_requestCount++;
                    device.HttpDownloadStringAsync(new DeviceValueRequest(m_apiRootPath + endpoint, GetValueOptions(new ValueRequestInfo(ValueRequestTypeEn.Values, endpoint))));
                }
            }

            EndLoad();
        }

        /// <summary>
        /// Sends at most one request per device and endpoint, preferring PUT and falling back to
        /// POST when the path item has no PUT. The endpoint needs an application/json request body
        /// and loaded data, and the body is sent only when a control under it changed. Each send
        /// raises m_requestCount, which OnResponse balances through SavedCount.
        /// </summary>
        public override void SaveValues()
        {
            if (this.State != ControlState.Saving)
                this.SetState(ControlState.Saving);

            BeginSave();

            foreach (IDevice device in m_devices)
            {
                CmOpenApi.ValueCollection vc = this.m_deviceValueCollection.CreateAddValueCollection(device);

                foreach (string endpoint in this.m_endpointPaths)
                {
                    if (vc.OpenApiDocument!.Paths.TryGetValue(endpoint, out OpenApiPathItem? pathItem))
                    {
                        if (pathItem != null)
                        {
                            OpenApiOperation? operation = null;
                            HttpMethod httpMethod = HttpMethod.Put;

                            if (pathItem.Operations.TryGetValue(OperationType.Put, out OpenApiOperation? operationPut) && operationPut != null)
                            {
                                operation = operationPut;
                                httpMethod = HttpMethod.Put;
                            }
                            else if (pathItem.Operations.TryGetValue(OperationType.Post, out OpenApiOperation? operationPost) && operationPost != null)
                            {
                                operation = operationPost;
                                httpMethod = HttpMethod.Post;
                            }

                            if (operation != null)
                            {
                                if (operation.RequestBody.Content.TryGetValue("application/json", out OpenApiMediaType? mediaType))
                                {
                                    if (vc.DataDocument.TryGetValue(endpoint, out JsonNode? dataNode))
                                    {
                                        if (dataNode != null)
                                        {
                                            bool changed = false;

                                            string jsonString = CreateJsonText(mediaType.Schema, endpoint, dataNode, ref changed);

                                            if (changed)
                                            {
                                                m_requestCount++;
                                                // The URL joins the device base URL, the API root
                                                // and the endpoint.
                                                device.HttpClient.SendAsync(device.HttpUrl + m_apiRootPath + endpoint, httpMethod, new StringContent(jsonString, Encoding.UTF8, "application/json"), OnResponse, null);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            EndSave();

        }

        /// <summary>
        /// Also clears every device's parsed document and values, so a new load starts empty.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            m_deviceValueCollection.Clear();
        }

        /// <summary>
        /// Receives download answers. Answers without a ValueRequestInfo tag return before
        /// counting. Tagged ones are routed by request type, then ReceivedCount rises and
        /// CheckReceiveStatus runs to detect the end of the round.
        /// </summary>
        public override void AddValue(string id, object? val, ValueOptions? vo = null)
        {
            if (vo == null || vo.Tag == null || vo.Tag.GetType() != typeof(ValueRequestInfo))
                return;

            ValueRequestInfo vri = (ValueRequestInfo)vo.Tag;

            switch (vri.ValueRequestType)
            {
                case ValueRequestTypeEn.Values:
                    ParseValues(vo.Device, val, vri);
                    break;

                case ValueRequestTypeEn.EntryDocument:
                    SetEntryDocument(vo.Device, id, val);
                    break;
            }

            ReceivedCount++;
            CheckReceiveStatus();
        }

        /// <summary>
        /// Runs when a round completes and does nothing while the state is Freeze. After the entry
        /// documents it applies the schemas and starts the values round; after the values it clears
        /// the stage and fills the controls.
        /// </summary>
        protected override void OnValuesLoaded()
        {
            if (State == ControlState.Freeze)
                return;

            switch (m_loadStage)
            {
                case LoadStageEn.LoadApiDocument:
                    EvaluateApiDocument();
                    LoadValuesS1();
                    break;

                case LoadStageEn.LoadValues:
                    m_loadStage = LoadStageEn.None;
                    InitGUI();
                    break;
            }
        }

        // Language settings
        static string tr(string text)
        {
            // Translations are looked up under the "CmOpenApi" context.
            return Translator.Translate("CmOpenApi", text);
        }
    }
}
