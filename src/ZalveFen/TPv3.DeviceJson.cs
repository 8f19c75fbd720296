/*
 * Loads device descriptions from JSON: a built-in resource first, then an optional user file in
 * the current directory whose entries replace built-in ones with the same type code. Each
 * description becomes a DeviceJson keyed by its type byte. It holds the type name, commands,
 * parameter name/unit pairs, event groups and attribute slots that a device node builds itself
 * from. Event groups are arranged so that index 0 is the alarm group, even when empty, and any
 * additional groups follow from index 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalveFen
{
    public partial class TPv3
    {
        public class DeviceJson
        {
            #region Variables
            public NameValue type;
            public NameValue[] command;
            public NameUnit[] parameter;
            /// <summary>
            /// Group 0 is the alarm list, possibly empty; groups 1 and up come from Additional
            /// Parameters in file order.
            /// </summary>
            public NameFlTrValue[][] evt;
            public NameValueValue[] attr;
            #endregion

            #region Statics
            /// <summary>
            /// Both sources fill the same dictionary, so a user entry whose type code is already
            /// present overwrites the built-in description.
            /// </summary>
            public static Dictionary<byte, DeviceJson> ReadDevJson()
            {
                string strPreDevJson = Encoding.UTF8.GetString(DeviceManager.ResourceStrings.devices);
                Dictionary<byte, DeviceJson> deviceCfg = new Dictionary<byte, DeviceJson>();
                ParseJson(strPreDevJson, deviceCfg);

                // user defined devices
                string userDevJsonPath = Environment.CurrentDirectory + @"\" + DeviceManager.ResourceStrings.DevicesJsonFile;

                // Without the file only the built-in list is used; a malformed file throws out of
                // this method.
                if (File.Exists(userDevJsonPath))
                {
                    strPreDevJson = File.ReadAllText(userDevJsonPath);
                    ParseJson(strPreDevJson, deviceCfg);
                }

                return deviceCfg;
            }

            // config parser
            private static void ParseJson(string sj, Dictionary<byte, DeviceJson> devDic)
            {
                // The text must be a JSON array with one object per device.
                JArray o = JArray.Parse(sj);

                for (int devNr = 0; devNr < o.Count; devNr++)
                {
                    byte devType = 0;
                    DeviceJson dc = new DeviceJson();
                    bool hasAlarms = false;
                    List<NameFlTrValue[]> evt = new List<NameFlTrValue[]>();

                    JObject jo = o[devNr].Value<JObject>();
                    foreach (JProperty t in jo.Properties())
                    {
                        // Properties before Type are skipped, so Type must come first in each
                        // object. An object whose Type is missing, non-integer or 0 is dropped
                        // entirely.
                        if (t.Name != "Type" && devType == 0)
                        {
                            continue;
                        }

                        switch (t.Name)
                        {

                            case "Type":
                                if (t.Value.Type == JTokenType.Integer)
                                {
                                    devType = t.Value.Value<byte>();
                                    dc.type = new NameValue(devType);
                                }
                                break;
                            case "Description":
                                // The name is applied only after a Type has been read.
                                if (t.Value.Type == JTokenType.String &&
                                    dc.type != null)
                                {
                                    dc.type.name = t.Value.Value<string>();
                                }
                                break;
                            case "Command":
                                if (t.Value.Type == JTokenType.Array)
                                {
                                    JArray lints = t.Value.Value<JArray>();
                                    dc.command = new NameValue[lints.Count];
                                    for (int cmdi = 0; cmdi < lints.Count; cmdi++)
                                    {
                                        // Each command is a [name, code] pair.
                                        dc.command[cmdi] = new NameValue(lints[cmdi][0].Value<string>(), lints[cmdi][1].Value<byte>());
                                    }
                                }
                                break;
                            case "Parameters":
                                if (t.Value.Type == JTokenType.Array)
                                {
                                    JArray lstrs = t.Value.Value<JArray>();
                                    dc.parameter = new NameUnit[lstrs.Count];
                                    for (int prami = 0; prami < lstrs.Count; prami++)
                                    {
                                        // Each parameter is a [name, unit] pair; its position
                                        // becomes the parameter index used in Data messages.
                                        dc.parameter[prami] = new NameUnit(lstrs[prami][0].Value<string>(), lstrs[prami][1].Value<string>());
                                    }
                                }
                                break;
                            case "Additional Parameters":
                                if (t.Value.Type == JTokenType.Array)
                                {
                                    JArray groups = t.Value.Value<JArray>();
                                    
                                    for (int groupi = 0; groupi < groups.Count; groupi++)
                                    {
                                        JArray lstr2 = groups[groupi].Value<JArray>();
                                        NameFlTrValue[] evtGroup = new NameFlTrValue[lstr2.Count];
                                        for (int evti = 0; evti < lstr2.Count; evti++)
                                        {
                                            // Each group is an array of [name, false text, true
                                            // text, config byte] rows; Device.Event decodes the
                                            // byte.
                                            evtGroup[evti] = new NameFlTrValue(lstr2[evti][0].Value<string>(), lstr2[evti][1].Value<string>(), lstr2[evti][2].Value<string>(), lstr2[evti][3].Value<byte>());
                                        }
                                        evt.Add(evtGroup);
                                    }
                                }
                                break;
                            case "Alarms":
                                if (t.Value.Type == JTokenType.Array)
                                {
                                    JArray lstr2 = t.Value.Value<JArray>();
                                    NameFlTrValue[] warn = new NameFlTrValue[lstr2.Count];
                                    for (int warni = 0; warni < lstr2.Count; warni++)
                                    {
                                        warn[warni] = new NameFlTrValue(lstr2[warni][0].Value<string>(), lstr2[warni][1].Value<string>(), lstr2[warni][2].Value<string>(), lstr2[warni][3].Value<byte>());
                                    }
                                    // The Alarms group lands at index 0 whether it appears before
                                    // or after Additional Parameters.
                                    if (evt.Count > 0)
                                    {
                                        evt.Insert(0, warn);
                                    }
                                    else
                                    {
                                        evt.Add(warn);
                                    }
                                    hasAlarms = true;
                                }
                                break;
                            case "Attributes":
                                if (t.Value.Type == JTokenType.Array)
                                {
                                    JArray atts = t.Value.Value<JArray>();
                                    dc.attr = new NameValueValue[atts.Count];
                                    for (int atti = 0; atti < atts.Count; atti++)
                                    {
                                        dc.attr[atti] = new NameValueValue(atts[atti][0].Value<string>(), atts[atti][1].Value<byte>(), atts[atti][2].Value<byte>());
                                    }
                                }
                                break;
                        }
                    }
                    // With external groups but no Alarms, an empty group is put first so that
                    // external groups still start at index 1; with neither, evt stays null.
                    if (evt.Count > 0)
                    {
                        if (!hasAlarms)
                        {
                            evt.Insert(0, new NameFlTrValue[0]);
                        }
                        dc.evt = evt.ToArray();
                    }
                    if (devType != 0)
                    {
                        // A later entry with the same type code replaces the earlier one, both
                        // within a source and across sources.
                        if (!devDic.ContainsKey(devType))
                        {
                            devDic.Add(devType, dc);
                        }
                        else
                        {
                            devDic[devType] = dc;
                        }
                    }
                }
            }
            #endregion

            #region Inline Classes
            // Name-Value class
            public class NameValue
            {
                public string name;

                public byte value;

                public NameValue() { }

                public NameValue(byte value)
                {
                    this.value = value;
                }

                public NameValue(string name, byte value)
                {
                    this.name = name;
                    this.value = value;
                }

                public override string ToString()
                {
                    // Gives, for example, Tx [10]; the device uses it in parse-error labels.
                    return name + " [" + value + "]";
                }
            };

            // Name-Unit class
            public class NameUnit
            {
                public string name;

                public string unit;

                public NameUnit() { }

                public NameUnit(string name, string unit)
                {
                    this.name = name;
                    this.unit = unit;
                }
            };

            // Name-Normal-Reverse-value class
            public class NameFlTrValue
            {
                public string name;

                /// <summary>
                /// Text shown while the event bit is clear.
                /// </summary>
                public string flStr;

                /// <summary>
                /// Text shown while the event bit is set.
                /// </summary>
                public string trStr;

                /// <summary>
                /// Packed event byte: value bit, type, access mode and mask position.
                /// </summary>
                public byte value;

                public NameFlTrValue() { }

                public NameFlTrValue(string name, string flStr, string trStr, byte value)
                {
                    this.name = name;
                    this.flStr = flStr;
                    this.trStr = trStr;
                    this.value = value;
                }
            };
            
            // Name-Value-Value class
            public class NameValueValue
            {
                public string name;

                public byte value1;

                public byte value2;

                public NameValueValue()
                {
                }

                public NameValueValue(string name, byte value1, byte value2)
                {
                    this.name = name;
                    this.value1 = value1;
                    this.value2 = value2;
                }

                public override string ToString()
                {
                    // Only the name appears where the object is shown as text.
                    return name;
                }
            };
            #endregion
        }
    }
}
