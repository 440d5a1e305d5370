/*
 * Checks system_info against the adapter addresses that Linux lists under /sys/class/net, in its
 * XML and in its HTML table. It then checks that system_user saves its user and system details to
 * system_user.xml and that a fresh instance loads them back.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace bravevex.tests
{
    public class system_tests
    {
        [Fact]
        public void system_info_finds_an_adapter_address()
        {
            string[] addresses = Directory.GetDirectories("/sys/class/net")
                .Select(adapter => File.ReadAllText(Path.Combine(adapter, "address")).Trim()).ToArray();
            system_info info = new system_info();
            info.init();
            Assert.Contains(info.MAC_address, addresses);
            Assert.Contains("MAC_address=\"" + info.MAC_address + "\"", info.get_XML_string());
            string table = info.get_table();
            Assert.StartsWith("<table border=1><tr><td>", table);
            // The table must list MAC_address directly before processor_id, so reordering the
            // fields fails this check.
            Assert.Contains("MAC_address</td><td>" + info.MAC_address + "</td></tr><tr><td>processor_id", table);
        }

        [Fact]
        public void system_user_saves_and_loads_user_and_identifiers()
        {
            system_user user = new system_user();
            user.init("ann", "ann@example.org");
            // Removing any old file first makes the later Load read what this Save wrote, not a
            // file left by an earlier run.
            if (File.Exists(user.path))
                File.Delete(user.path);
            user.Save();
            Assert.Equal("system_user.xml", Path.GetFileName(user.path));

            // The loaded copy comes from a new instance, so each field compared below must have
            // passed through the file.
            system_user loaded = (system_user)new system_user().Load();
            Assert.Equal("ann", loaded.user.name);
            Assert.Equal("ann@example.org", loaded.user.e_mail);
            Assert.Equal(user.system.MAC_address, loaded.system.MAC_address);
            Assert.Equal(user.system.OS, loaded.system.OS);
        }
    }
}
