/*
 * Counts user clicks on buttons and menu items for usage statistics. The AllBtnClickHook overloads
 * start a recursive walk that descends into Grid, Canvas, StackPanel and DockPanel children and
 * into ItemCollections. It attaches a counting Click handler to every Button and MenuItem it
 * reaches. All counts go into one static dictionary shared by every hooked window, control and
 * menu, and JsonData serializes that dictionary. Hooking the same control twice attaches two
 * handlers, so each click is then counted twice.
 */
namespace IxneRix
{
    using System;
    using System.Collections.Generic;
    using System.Web.Script.Serialization;
    using System.Windows;
    using System.Windows.Controls;

    internal class DataAnalysis
    {
        /// <summary>
        /// Maps a button name or menu header to its click count. Each count starts as a boxed int 1
        /// and is read back through ToString and int.Parse.
        /// </summary>
        public static Dictionary<string, Object> ButtonClickCountDict = new Dictionary<string, Object>();
        public static void AllBtnClickHook(Window w)
        {
            // Only a window whose Content is a Grid is walked. Any other root type leaves the
            // window unhooked.
            var g = w.Content as Grid;
            if (g != null)
            {
                FindButtons(g);
            }
        }
        //Hooke user control
        public static void AllBtnClickHook(UserControl uc)
        {
            var g = uc.Content as Grid;
            if (g != null)
            {
                FindButtons(g);
            }
        }
        //Hooke context menu
        public static void AllBtnClickHook(ContextMenu cm)
        {
            if (cm != null)
            {
                FindButtons(cm.Items);
            }
        }
        //Hooke Button
        public static void FindButtons(object obj)
        {
            // Elements that are not one of the listed containers, Button or MenuItem are not
            // descended into. A Button inside a Border or a ScrollViewer is not hooked, and
            // neither are the sub-items of a MenuItem.
            if (obj is Grid)
            {
                var g = obj as Grid;
                if (g != null)
                {
                    UIElementCollection child = g.Children;
                    foreach (UIElement ele in child)
                    {
                        FindButtons(ele);
                    }
                }
            }
            else if (obj is Canvas)
            {
                var c = obj as Canvas;
                if (c != null)
                {
                    UIElementCollection child = c.Children;
                    foreach (UIElement ele in child)
                    {
                        FindButtons(ele);
                    }
                }
            }
            else if (obj is StackPanel)
            {
                var g = obj as StackPanel;
                if (g != null)
                {
                    UIElementCollection child = g.Children;
                    foreach (UIElement ele in child)
                    {
                        FindButtons(ele);
                    }
                }
            }
            else if (obj is DockPanel)
            {
                var g = obj as DockPanel;
                if (g != null)
                {
                    UIElementCollection child = g.Children;
                    foreach (UIElement ele in child)
                    {
                        FindButtons(ele);
                    }
                }
            }
            else if (obj is ItemCollection)
            {
                foreach (object item in (ItemCollection)obj)
                {
                    FindButtons(item);
                }
            }
            else
            {
                if (obj is Button)
                {
                    var btn = (Button)obj;
                    btn.Click += (o, e) =>
                    {
                        // Buttons are counted under their Name. All unnamed buttons share the key
                        // for an empty name.
                        String btnName = btn.Name;
                        if (!ButtonClickCountDict.ContainsKey(btnName))
                        {
                            ButtonClickCountDict.Add(btnName, 1);
                        }
                        else
                        {
                            try
                            {
                                // Example: after a first click on "SendBtn" the value is 1, and
                                // the second click parses "1" and stores 2.
                                ButtonClickCountDict[btnName] = int.Parse(ButtonClickCountDict[btnName].ToString()) + 1; 
                            }
                            catch (Exception )
                            {
                            }
                        }
                    };
                }
                else
                {
                    if (obj is MenuItem)
                    {
                        var mi = (MenuItem)obj;
                        mi.Click += (o, e) =>
                        {
                            // Type.Name for a string header is "String", which the comparison
                            // below accepts whatever the letter case.
                            String type = mi.Header.GetType().Name;
                            String name = mi.Header.ToString();
                            //http://msdn.microsoft.com/zh-cn/library/system.type.name.aspx
                            if (!type.Equals("string", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // A menu item whose header is not a string is counted under the
                                // resource text XPHONE_CHK_UPDATE, so all such items share one
                                // entry.
                                name = Properties.Resources.XPHONE_CHK_UPDATE;
                            }
                            if (!ButtonClickCountDict.ContainsKey(name))
                            {
                                ButtonClickCountDict.Add(name, 1);
                            }
                            else
                            {
                                try
                                {
                                    ButtonClickCountDict[name] = int.Parse(ButtonClickCountDict[name].ToString()) + 1;
                                }
                                catch (Exception )
                                {
                                }
                            }
                        };
                    }
                }                
            }
        }

        private static Dictionary<String, Object> JsonToDictionary(String jsonData)
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();
            try
            {
                return ser.Deserialize<Dictionary<String, Object>>(jsonData);
            }
            catch (Exception e)
            {
                // The error is re-thrown as a plain Exception with the same message. The original
                // exception type and stack are lost.
                throw new Exception(e.Message);
            }            
        }

        public static String DictionaryToJson(Dictionary<String, Object> dic)
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();
            try
            {
                // Produces a JSON object such as {"SendBtn":2,"Settings":1}.
                return ser.Serialize(dic);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Returns the click counts as JSON, or "" if serialization fails.
        /// </summary>
        public static String JsonData()
        {
            String ret = "";
            try
            {
                ret = DictionaryToJson(ButtonClickCountDict);
            }
            catch (Exception)
            {
            }
            return ret;
        }
    }
}
