using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Mivoto.Forms;
using Mivoto.Models;
using Xunit;
using YamlDotNet.Serialization;

namespace Mivoto.Tests
{
    /// <summary>
    /// Every form of 003 in the build opens with its resources, and every resource the code reads is there.
    /// </summary>
    public class FormsAndResourcesTests
    {
        /// <summary>The forms in the build, made with the arguments the program gives them.</summary>
        static IEnumerable<Func<Form>> NewForms() => new Func<Form>[]
        {
            () => new BetaFeatureOptinForm(),
            () => new ConfirmToUseMivotoSyncForm(),
            () => new NoDirectFileBinForm(),
            () => new SuggestPlanUpgradeForm(),
            () => new LoginForm(null, TestServer.Airbrake, TestServer.ClientOn(null)),
        };

        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));

        [Fact]
        public void EveryFormOpensWithItsTextsAndNoControlCoversAnother()
        {
            foreach (var newForm in NewForms())
                using (var form = newForm())
                {
                    form.Show();
                    Application.DoEvents();
                    Assert.False(string.IsNullOrEmpty(form.Text), form.Name);
                    Assert.NotNull(form.Icon);
                    foreach (var c in new[] { form }.Concat(All(form)))
                    {
                        if ((c is ButtonBase b && b.Image == null) || (c is Label l && l.BorderStyle == BorderStyle.None))
                            Assert.False(string.IsNullOrEmpty(c.Text), form.Name + "." + c.Name);
                        var shown = c.Controls.Cast<Control>().Where(k => k.Visible && k.Dock == DockStyle.None).ToArray();
                        foreach (var a in shown)
                            Assert.DoesNotContain(shown, o => o != a && o.Bounds.IntersectsWith(a.Bounds));
                    }
                    form.Close();
                }
        }

        [Fact]
        public void EveryResourceTheCodeReadsIsThere()
        {
            var tables = new[] { typeof(Properties.Resources), typeof(strings), typeof(roleNames), typeof(Util.CloudSync3.Strings2),
                typeof(ErrorMessageStrings), typeof(DownloadLimitText), typeof(FileDeliveryLangs) };
            foreach (var p in tables.SelectMany(t => t.GetProperties(BindingFlags.Static | BindingFlags.NonPublic))
                .Where(p => p.PropertyType != typeof(ResourceManager) && p.PropertyType != typeof(CultureInfo)))
            {
                var value = p.GetValue(null);
                Assert.True(value != null, p.DeclaringType.Name + "." + p.Name);
                // Texts the code formats take {n} placeholders (the STORM notices take #{name} ones).
                if (value is string format && p.DeclaringType != typeof(Properties.Resources) && !format.Contains("#{"))
                    string.Format(format, 1, 2, 3);
            }
            foreach (var role in Enum.GetNames(typeof(Libms2.Enums.VolRole)))
                Assert.NotNull(roleNames.ResourceManager.GetString(role));
            var yaml = new DeserializerBuilder().Build();
            Assert.NotNull(yaml.Deserialize<DokanEnv>(Properties.Resources.DokanEnv));
            Assert.NotNull(yaml.Deserialize<StormUpdateModel>(Properties.Resources.StormUpdate));
        }
    }
}
