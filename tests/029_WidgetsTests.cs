using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Mango.Data;
using Mango.Widgets;
using Xunit;

namespace Tests
{
    public class MangoWidgetsTests
    {
        private static Form ShowForm(params Control[] controls)
        {
            var form = new Form { ClientSize = new Size(300, 200) };
            form.Controls.AddRange(controls);
            form.Show();
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void SplashScreenShowsThePictureAndCloses()
        {
            var picture = new Bitmap(40, 30);
            using (var g = Graphics.FromImage(picture)) g.Clear(Color.Red);
            var splash = new SplashScreen(picture, false);
            splash.Icon = SystemIcons.Application;
            splash.Show();
            Application.DoEvents();
            Assert.True(splash.Visible);
            Assert.Equal(picture.Size, splash.ClientSize);
            Assert.False(splash.TopMost);

            splash.Close();
            Assert.True(splash.IsDisposed);
            splash.Dispose();
        }

        private class TestAboutBox : AboutBoxBase
        {
            public override Image Image => new Bitmap(8, 8);
            public override string HgRevision => "rev-1234abcd";
        }

        [Fact]
        public void AboutBoxShowsTheRevisionAndClosesWithOk()
        {
            using (var about = new TestAboutBox())
            {
                about.Shown += (s, e) => ((Button)about.AcceptButton).PerformClick();
                Assert.Equal(DialogResult.OK, about.ShowDialog());
                var texts = about.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).Select(c => c.Text);
                Assert.Contains(texts, t => t.Contains("rev-1234abcd"));
            }
        }

        [Fact]
        public void EditMenuFollowsTheFocusedTextBox()
        {
            var textBox = new TextBox { Text = "hello world" };
            var edit = new ToolStripMenuItem("Edit");
            var menu = new MenuStrip();
            menu.Items.Add(edit);
            using (var form = ShowForm(textBox, menu))
            {
                new EditMenuManager().ConnectMenus(edit);
                textBox.Focus();
                textBox.Select(0, 6);
                edit.ShowDropDown();
                var items = edit.DropDownItems.OfType<ToolStripMenuItem>().ToDictionary(i => i.Name);
                Assert.True(items["Copy"].Enabled);
                Assert.True(items["Cut"].Enabled);
                Assert.True(items["Select All"].Enabled);
                Assert.False(items["Redo"].Enabled);

                items["Delete"].PerformClick();
                Assert.Equal("world", textBox.Text);
                items["Select All"].PerformClick();
                Assert.Equal(5, textBox.SelectionLength);
                edit.HideDropDown();

                // Read-only text offers no cut or delete.
                textBox.ReadOnly = true;
                edit.ShowDropDown();
                Assert.True(items["Copy"].Enabled);
                Assert.False(items["Cut"].Enabled);
                Assert.False(items["Delete"].Enabled);
                edit.HideDropDown();
            }
        }

        [Fact]
        public void ContextEditMenuSelectsAllCellsOfTheFocusedGrid()
        {
            var grid = new DataGridView { ColumnCount = 2, Dock = DockStyle.Fill, AllowUserToAddRows = false };
            grid.Rows.Add("a", "b");
            grid.Rows.Add("c", "d");
            using (var form = ShowForm(grid))
            {
                var contextMenu = new ContextMenuStrip();
                new ContextEditMenuManager().ConnectMenus(contextMenu);
                grid.Focus();
                grid.ClearSelection();
                contextMenu.Show(grid, new Point(5, 5));
                var items = contextMenu.Items.OfType<ToolStripMenuItem>().ToDictionary(i => i.Name);
                Assert.False(items["Copy"].Enabled);
                Assert.True(items["Select All"].Enabled);
                Assert.False(items["Paste"].Enabled);

                items["Select All"].PerformClick();
                Assert.Equal(4, grid.SelectedCells.Count);
                contextMenu.Close();
            }
        }

        [Fact]
        public void LabeledSliderKeepsValueAndReportsEachChangeOnce()
        {
            var slider = new LabeledSlider();
            using (var form = ShowForm(slider))
            {
                slider.Minimum = 0m;
                slider.Maximum = 5m;
                Assert.True(slider.Valid);
                var reported = new System.Collections.Generic.List<decimal>();
                slider.ValueChangedEvent += (s, v) => reported.Add(v);
                slider.Value = 2.5m;
                slider.Value = 2.5m;
                Assert.Equal(2.5m, slider.Value);
                Assert.Equal(new[] { 2.5m }, reported);
                var trackBar = Descendants(slider).OfType<TrackBar>().Single();
                Assert.Equal(50, trackBar.Value);

                // Moving the slider updates the value by its step (0.05 here) and reports it.
                trackBar.Value = 80;
                Assert.Equal(4.0m, slider.Value);
                Assert.Equal(new[] { 2.5m, 4.0m }, reported);

                // A range with Minimum above Maximum is invalid and disables the control.
                slider.Minimum = 6m;
                Assert.False(slider.Valid);
                Assert.False(slider.Enabled);
            }
        }

        [Fact]
        public void NumericTextBoxRestoresTheLastGoodValueOnBadInput()
        {
            var box = new NumericTextBox { CheckRange = true, MinValue = 1, MaxValue = 10, Value = 5 };
            var other = new TextBox { Top = 40 };
            using (var form = ShowForm(box, other))
            {
                box.Text = "42";
                Assert.False(form.ValidateChildren());
                Assert.Equal(5, box.Value);

                box.Text = "abc";
                Assert.False(form.ValidateChildren());
                Assert.Equal("5", box.Text);

                box.Text = "10";
                Assert.True(form.ValidateChildren());
                box.Text = "";
                form.ValidateChildren();
                Assert.Equal(10, box.Value);
            }
        }

        [Fact]
        public void SelectionStrategyWidgetShowsAStrategyAndReportsUserChoices()
        {
            var widget = new SelectionStrategyWidget { TissueCategoryName = "Tumor" };
            using (var form = new Form())
            {
                form.Controls.Add(widget);
                form.Show();
                int changes = 0;
                widget.SelectionStrategyChangedEvent += () => changes++;

                widget.UpdateToStrategy(new SelectionStrategy("Tumor", SelectionStrategy.SelectionType.BestField, 7, 40, SelectionStrategy.GridSize.GridSize3));
                Assert.Equal(0, changes);
                var s = widget.Strategy;
                Assert.Equal(SelectionStrategy.SelectionType.BestField, s.StrategyType);
                Assert.Equal(7, s.NumberOfFields);
                Assert.Equal(40, s.Threshold);
                Assert.Equal(SelectionStrategy.GridSize.GridSize3, s.Grid);
                Assert.Equal("Tumor", s.CategoryOfInterest);

                ((RadioButton)widget.Controls.Find("WholeFieldRadioButton", true).Single()).Checked = true;
                Assert.True(changes > 0);
                s = widget.Strategy;
                Assert.Equal(SelectionStrategy.SelectionType.WholeField, s.StrategyType);
                Assert.Equal(0, s.Threshold);
                Assert.Equal(SelectionStrategy.GridSize.NotUsed, s.Grid);
            }
        }

        private class KeyedBox : NumericTextBox
        {
            public bool Swallows(char c) { var e = new KeyPressEventArgs(c); OnKeyPress(e); return e.Handled; }
        }

        [Theory]
        [InlineData('7', false)]
        [InlineData('-', false)]
        [InlineData('\b', false)]
        [InlineData('a', true)]
        [InlineData('.', true)]
        public void NumericTextBoxLetsThroughOnlyWholeNumberKeys(char key, bool swallowed)
        {
            using (var box = new KeyedBox())
                Assert.Equal(swallowed, box.Swallows(key));
        }

        [Theory]
        [InlineData(SortOrder.Ascending, "apple", "Banana", -1)]
        [InlineData(SortOrder.Descending, "apple", "Banana", 1)]
        [InlineData(SortOrder.Ascending, "apple", "APPLE", 0)]
        [InlineData(SortOrder.None, "apple", "Banana", 0)]
        public void ListViewSorterComparesTheChosenColumnInTheChosenOrder(SortOrder order, string x, string y, int sign)
        {
            // Column 0 sorts the other way, so comparing the wrong column shows.
            var sorter = new ListViewColumnSorter { SortColumn = 1, SortOrder = order };
            var itemX = new ListViewItem(new[] { "2", x });
            var itemY = new ListViewItem(new[] { "1", y });
            Assert.Equal(sign, Math.Sign(sorter.Compare(itemX, itemY)));
        }

        [Theory]
        [InlineData(new[] { "c", "b" }, false, 1)]
        [InlineData(new[] { "x", "y" }, true, 0)]
        [InlineData(new[] { "x", "y" }, false, -1)]
        public void RefilledComboKeepsItsSelectionByText(string[] newItems, bool orFirst, int expectedIndex)
        {
            using (var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList })
            {
                box.Items.AddRange(new object[] { "a", "b" });
                box.SelectedIndex = 1;
                if (orFirst) box.RefillAndKeepSelectionOrFirst(newItems);
                else box.RefillAndKeepSelection(newItems);
                Assert.Equal(expectedIndex, box.SelectedIndex);
            }
        }

        [Theory]
        [InlineData(0, 5, 2, 10, 20, 15)]
        [InlineData(10, 20, 15, 0, 5, 2)]
        [InlineData(0, 100, 50, 40, 60, 45)]
        public void NumericUpDownMovesToAnyRangeAndValue(int oldMin, int oldMax, int oldValue, int min, int max, int value)
        {
            using (var upDown = new CyvirelNumericUpDown { Minimum = oldMin, Maximum = oldMax, Value = oldValue })
            {
                upDown.SetRangeAndValue(new FenteRia.Range<decimal>(min, max), value);
                Assert.Equal(new decimal[] { min, max, value }, new[] { upDown.Minimum, upDown.Maximum, upDown.Value });
            }
        }

        [Theory]
        [InlineData(Keys.Control | Keys.Shift, Keys.Control, true, false)]
        [InlineData(Keys.Control | Keys.Shift, Keys.Control | Keys.Shift, true, true)]
        [InlineData(Keys.Control, Keys.Control | Keys.Shift, false, false)]
        public void SimulatedModifiersAreIncludedOrMatchedAndUnwind(Keys held, Keys asked, bool included, bool matched)
        {
            using (new MouseKeysSimulator(Keys.Alt))
            {
                using (new MouseKeysSimulator(held))
                {
                    Assert.Equal(included, MouseKeys.Include(asked));
                    Assert.Equal(matched, MouseKeys.Match(asked));
                }
                Assert.True(MouseKeys.Match(Keys.Alt));
            }
        }

        [Theory]
        [InlineData(2, 2)]
        [InlineData(3, 1)]
        public void ResampleSelectorSelectsTheGivenBinSizeOrTheFirst(int factor, int expectedFactor)
        {
            var selector = new ResampleSelector();
            using (var form = ShowForm(selector))
            {
                selector.SetBinSizeEntries(new[] { FenteRia.ResampleSettings.Unity, new FenteRia.ResampleSettings(2, FenteRia.SampleType.Down) });
                selector.ResampleValue = new FenteRia.ResampleSettings(factor, FenteRia.SampleType.Down);
                Assert.Equal(expectedFactor, selector.ResampleValue.Factor);
            }
        }

        [Fact]
        public void ResampleSelectorShowsEachBinSizeByItsDescription()
        {
            var selector = new ResampleSelector();
            using (var form = ShowForm(selector))
            {
                var twice = new FenteRia.ResampleSettings(2, FenteRia.SampleType.Down);
                selector.SetBinSizeEntries(new[] { FenteRia.ResampleSettings.Unity, twice });
                selector.ResampleValue = twice;
                Assert.Equal(twice.Description, selector.Text);
            }
        }

        [Fact]
        public void ProcessModalDialogShowsTheTitleAndMessageItWasGiven()
        {
            using (var dialog = new ProcessModalDialog("Check", "first\nsecond", new[] { "Yes", null, "No" }, null))
            {
                dialog.Show();
                Application.DoEvents();
                Assert.Equal("Check", dialog.Text);
                var message = (MultiLineLabel)dialog.Controls.Find("textMsg", true).Single();
                Assert.Equal(new[] { "first", "second" }, message.Lines);
            }
        }

        [Fact]
        public void PleaseWaitDialogShowsItsLabelAndTitle()
        {
            using (var dialog = new PleaseWaitDialog())
            {
                dialog.Show();
                Application.DoEvents();
                Assert.NotEmpty(dialog.Text);
                Assert.Contains(dialog.Controls.Cast<Control>(), c => c is Label && c.Visible && c.Text.Length > 0);
            }
        }

        private static System.Collections.Generic.IEnumerable<Control> Descendants(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (var d in Descendants(child)) yield return d;
            }
        }
    }
}
