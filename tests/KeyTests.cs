using System.Linq;
using System.Windows.Forms;
using Xunit;
using static CSViewer.Tests.Device;
using static CSViewer.Tests.Session;

namespace CSViewer.Tests
{
    public class KeyTests
    {
        /// <summary>
        /// "Broken" names an unknown key and must be dropped; the last item has a comma in its
        /// name, a space before the quote and a line break before [end].
        /// </summary>
        const string keylist = "[keylist]\n[newitem]\"Ctrl Alt Del\"\n[down] CONTROL ALT DELETE [up] DELETE ALT CONTROL [end]\n"
            + "[newitem]\"Broken\"\n[type] NO_SUCH_KEY [end]\n[newitem] \"Print Screen, Print Screen\"\n[type] PRINTSCREEN PRINTSCREEN\n [end]\n";

        // Ctrl, Alt, Delete down, then up in reverse
        static readonly byte[] CtrlAltDel = Key(17, true).Concat(Key(18, true)).Concat(Key(127, true))
            .Concat(Key(127, false)).Concat(Key(18, false)).Concat(Key(17, false)).ToArray();

        [Fact]
        public void KeyBuilderReadsQuotedNamesVerbsAndLeavesOutUnknownKeys()
        {
            KeyBuilder kb = new KeyBuilder();
            kb.Source = keylist;
            Key_Seq[] items = kb.KeyDef;
            Assert.Equal(new[] { "Ctrl Alt Del", "Print Screen, Print Screen" }, items.Select(k => k.Name));
            // Codes come in pairs of key and verb: 1 for down, 2 for up, 3 for type.
            Assert.Equal(new[] { 17, 1, 18, 1, 127, 1, 127, 2, 18, 2, 17, 2 }, items[0].Codes);
            Assert.Equal(new[] { 154, 3, 154, 3 }, items[1].Codes);
            kb.Source = "[keylist]\n[newitem]\"Insert\"\n[type] INSERT [end]\n";
            Assert.Equal(new[] { Global.VK_INSERT, 3 }, kb.KeyDef[0].Codes);
        }

        [Fact]
        public void SendMyKeysShowsTheBuiltInItemsThenTheDevicesAndSendsByTheFlags()
        {
            using (Session s = new Session())
            {
                ComboBox list = s.Get<ComboBox>("cmbSendMyKeys");
                // The built-in items, present before the device sends any list.
                Assert.Equal(new[] { "-Send My Keys-", "Print Screen", "Print Screen, Print Screen", "Scroll Lock", "Scroll Lock, Scroll Lock" },
                    list.Items.Cast<string>());
                s.Peer.Send(Config(keylist));
                // Three items: the header, Ctrl Alt Del and the Print Screen pair; the device's
                // list replaces the built-in one and leaves out "Broken".
                Until(() => list.Items.Count == 3 && (string)list.Items[1] == "Ctrl Alt Del");
                list.SelectedIndex = 1;
                Until(() => s.Peer.Got(CtrlAltDel));
                list.SelectedIndex = 2;
                // Each typed key goes down and then up.
                Until(() => s.Peer.Got(Key(154, true).Concat(Key(154, false)).Concat(Key(154, true)).Concat(Key(154, false)).ToArray()));
                // After sending, the list returns to its header.
                Assert.Equal(0, list.SelectedIndex);
            }
        }

        [Fact]
        public void SendKeysSendsTheKeysDownThenUpInReverse()
        {
            using (Session s = new Session())
            {
                s.Get<ComboBox>("cmbSendKeys").SelectedIndex = 1;
                Until(() => s.Peer.Got(CtrlAltDel));
            }
        }
    }
}
