// Stand-in for the package's resources: inflates the project's Resources/layout and Resources/menu XML,
// with ids from the Resource class that the build generated from the same files, and reads
// Properties/AndroidManifest.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    internal static class Resources
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        /// <summary>The field of the app's Resource.{kind} class with this name or id.</summary>
        static FieldInfo[] Fields(string kind) =>
            Device.App.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Layout") != null)
                .GetNestedType(kind).GetFields(BindingFlags.Public | BindingFlags.Static);

        static string NameOf(string kind, int id) => Fields(kind).First(f => (int)f.GetValue(null) == id).Name;

        static int IdOf(string name) => (int?)Fields("Id").FirstOrDefault(f => f.Name == name)?.GetValue(null) ?? 0;

        static XElement Load(string folder, string name) =>
            XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", folder, name + ".xml")).Root;

        internal static View Inflate(int layout) => Build(Load("layout", NameOf("Layout", layout)));

        static View Build(XElement element)
        {
            string kind = element.Name.LocalName.Split('.').Last();
            // Unlisted tags become a plain View or ViewGroup, whereas Android instantiates the
            // named class or throws InflateException.
            View view = kind switch
            {
                "TextView" => new TextView(),
                "EditText" => new EditText(),
                "Button" => new Button(),
                "ImageView" => new ImageView(),
                "LinearLayout" => new LinearLayout(),
                "Toolbar" => new Android.Support.V7.Widget.Toolbar(),
                "AdView" => new Android.Gms.Ads.AdView(),
                _ => element.HasElements ? new ViewGroup() : new View()
            };
            view.Kind = kind;
            string id = (string)element.Attribute(android + "id");
            if (id != null)
            {
                view.IdName = id.Substring(id.IndexOf('/') + 1);
                view.Id = IdOf(view.IdName);
            }
            if (view is TextView textView) textView.Text = (string)element.Attribute(android + "text");
            // Only id, text and visibility are read, and other attributes are ignored.
            view.Visibility = (string)element.Attribute(android + "visibility") switch
            {
                "invisible" => ViewStates.Invisible,
                "gone" => ViewStates.Gone,
                _ => ViewStates.Visible
            };
            foreach (var child in element.Elements())
                ((ViewGroup)view).Children.Add(Build(child));
            return view;
        }

        internal static void InflateMenu(int menu, IMenu into)
        {
            foreach (var item in Load("menu", NameOf("Menu", menu)).Descendants("item"))
            {
                string id = (string)item.Attribute(android + "id") ?? "/";
                ((Menu)into).Items.Add(new MenuItem(IdOf(id.Substring(id.IndexOf('/') + 1)), (string)item.Attribute(android + "title")));
            }
        }
    }

    /// <summary>Properties/AndroidManifest.xml as the package manager reads it.</summary>
    internal static class Manifest
    {
        static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        static readonly XElement root = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root;

        internal static string Package => (string)root.Attribute("package");
        internal static string VersionName => (string)root.Attribute(android + "versionName");
        internal static readonly HashSet<string> Permissions =
            root.Elements("uses-permission").Select(e => (string)e.Attribute(android + "name")).ToHashSet();
    }
}
