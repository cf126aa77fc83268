/*
 * Address-book picker dialog that fetches addresses, users and groups from the client on a
 * background worker and shows them by category: a category grid on one side and an entry grid on
 * the other. Each AddressCategory carries delegates that filter its entries by the filter-box
 * text, build the entry grid's columns and read the selected rows. CategorySelected rebinds and
 * rebuilds the entry grid when the category changes or a load finishes. Selecting entries fills
 * SelectedEntries with those that have a non-blank mail address and enables OK. The form closes
 * itself when the client raises MivotoDisconn or RunNativeAppAuth.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Forms;
using Autofac;
using Mivoto.Models;
using Mivoto.Util;
using Libms2.Model;
using UIParts;

namespace Mivoto
{
	public partial class AddrForm : Form
	{
		private readonly MivotoClient client;
		readonly IComponentContext container;

		public AddrForm(IComponentContext container, MivotoClient client)
		{
			InitializeComponent();
			this.container = container;
			this.client = client;
			// Each Rx subscription goes into autoDisposer, which holds the IDisposable whose
			// disposal detaches the handler from client.
			autoDisposer.Add(
				Observable.FromEventPattern(
					(EventHandler h) => client.MivotoDisconn += h,
					(EventHandler h) => client.MivotoDisconn -= h)
				.Subscribe(_ => Close())
			);
			// h.Invoke converts the EventHandler to the event's own delegate type; removal still
			// matches because delegates with the same target and method compare equal.
			autoDisposer.Add(
				Observable.FromEventPattern(
					(EventHandler h) => client.RunNativeAppAuth += h.Invoke,
					(EventHandler h) => client.RunNativeAppAuth -= h.Invoke)
				.Subscribe(_ => Close())
			);

			Icon = Properties.Resources.FormIco;
		}

		/// <summary>
		/// These start empty so filtering before the first load yields no rows; bwAddr_DoWork
		/// replaces them from the worker thread.
		/// </summary>
		private Address[] addresses = {};
		private UserEntry[] users = {};
		private GroupEntry[] groups = {};
		private Libms2.Model.AddressGroup[] addressGroups = {};

		/// <summary>
		/// Bound to gvCat in AddrForm_Load; its order sets the category rows: addresses, users,
		/// groups.
		/// </summary>
		private readonly BindingList<AddressCategory> addressCategoryList = new BindingList<AddressCategory>();

		private void AddrForm_Load(object sender, EventArgs e)
		{
			Util.AnalyticsShim.TrackEvent("Open address book");

			catBindingSource.DataSource = addressCategoryList;
			// Address category: each fetched Address is wrapped in an AddressEntry and kept when
			// TestKeywords accepts the filter text.
			addressCategoryList.Add(new AddressCategory {
				categoryName = strings.CatAddr,
				categoryIcon = global::Mivoto.Properties.Resources.CatAddr,
				getFilteredEntries = (keywords) =>
					addresses
						.Select(oneAddress => new AddressEntry(oneAddress))
						.Where(entry => entry.TestKeywords(keywords))
						.ToArray(),
				buildGrid = gv => {
					// With AutoGenerateColumns off in the designer, these are the only columns
					// shown, since CategorySelected clears the grid before calling buildGrid.
					gv.Columns.Add(new DataGridViewColumn
					               {
						               Name = strings.address_book_tableview_column_family_name,
						               DataPropertyName = "姓",
						               Width = 80,
						               CellTemplate = new DataGridViewTextBoxCell(),
					               });
					gv.Columns.Add(new DataGridViewColumn
					               {
						               Name = strings.address_book_tableview_column_first_name,
						               DataPropertyName = "名",
						               Width = 80,
						               CellTemplate = new DataGridViewTextBoxCell(),
					               });
					gv.Columns.Add(new DataGridViewColumn
					               {
						               Name = strings.address_book_tableview_column_mail_address,
						               DataPropertyName = "メールアドレス",
						               Width = 150,
						               CellTemplate = new DataGridViewTextBoxCell(),
					               });
					gv.Columns.Add(new DataGridViewColumn
					               {
						               Name = strings.address_book_tableview_column_department,
						               DataPropertyName = "所属",
						               Width = 80,
						               AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
						               CellTemplate = new DataGridViewTextBoxCell(),
					               });
				},
				getSelectedEntries = () =>
					gvEnt.SelectedRows
						.Cast<DataGridViewRow>()
						.Select(row => row.DataBoundItem)
						.Cast<AddressEntry>(),
			});
			// User category: 所属 is the common_name of the group whose id equals the user's
			// group_id, or "" when no group matches.
			addressCategoryList.Add(new AddressCategory {
				categoryName = strings.CatUser,
				categoryIcon = global::Mivoto.Properties.Resources.CatUser,
				getFilteredEntries = (keywords) =>
					users
						.Select(oneUser => new AddressEntry {
							姓 = oneUser.family_name,
							名 = oneUser.first_name,
							メールアドレス = oneUser.email,
							所属 = groups.Where(group => group.id == oneUser.group_id).Select(group => group.common_name).FirstOrDefault() ?? "",
						})
						.Where(entry => entry.TestKeywords(keywords))
						.ToArray(),
				buildGrid = gv => {
					gv.Columns.Add(new DataGridViewColumn
					               {
						               Name = strings.address_book_tableview_column_family_name,
						               DataPropertyName = "姓",
						               Width = 80,
						               CellTemplate = new DataGridViewTextBoxCell(),
					               });
					gv.Columns.Add(new DataGridViewColumn
					               {
						               Name = strings.address_book_tableview_column_first_name,
						               DataPropertyName = "名",
						               Width = 80,
						               CellTemplate = new DataGridViewTextBoxCell(),
					               });
					gv.Columns.Add(new DataGridViewColumn
					               {
						               Name = strings.address_book_tableview_column_mail_address,
						               DataPropertyName = "メールアドレス",
						               Width = 150,
						               CellTemplate = new DataGridViewTextBoxCell(),
					               });
					gv.Columns.Add(new DataGridViewColumn
					               {
						               Name = strings.address_book_tableview_column_department,
						               DataPropertyName = "所属",
						               Width = 80,
						               AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
						               CellTemplate = new DataGridViewTextBoxCell(),
					               });
				},
				getSelectedEntries = () =>
					gvEnt.SelectedRows
						.Cast<DataGridViewRow>()
						.Select(row => row.DataBoundItem)
						.Cast<AddressEntry>(),
			});
			// Group category: each row keeps its members as entries, so getSelectedEntries below
			// expands a selected group of 3 members into 3 AddressEntry values.
			addressCategoryList.Add(new AddressCategory {
				categoryName = strings.CatGroup,
				categoryIcon = global::Mivoto.Properties.Resources.CatGroup,
				getFilteredEntries = (keywords) =>
					addressGroups
						.Select(oneAddressGroup => new Models.AddressGroup {
							グループ名 = oneAddressGroup.name,
							メンバー数 = oneAddressGroup.addresses.Length,
							entries = oneAddressGroup.addresses.Select(address => new AddressEntry(address)),
						})
						.Where(entry => entry.TestKeywords(keywords))
						.ToArray(),
				buildGrid = gv => {
					gv.Columns.Add(new DataGridViewColumn
					               {
						               Name = strings.address_book_tableview_column_group,
						               DataPropertyName = "グループ名",
						               Width = 200,
						               CellTemplate = new DataGridViewTextBoxCell(),
					               });
					gv.Columns.Add(new DataGridViewColumn
					               {
						               Name = strings.address_book_tableview_column_member,
						               DataPropertyName = "メンバー数",
						               Width = 80,
						               AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill,
						               CellTemplate = new DataGridViewTextBoxCell(),
					               });
				},
				getSelectedEntries = () =>
					gvEnt.SelectedRows
						.Cast<DataGridViewRow>()
						.Select(row => row.DataBoundItem)
						.Cast<Models.AddressGroup>()
						.SelectMany(group => group.entries),
			});

			// Starts the first load as if Refresh were pressed, then focuses the entry grid.
			bRefr_Click(sender, e);
			gvEnt.Select();
		}

		/// <summary>
		/// Runs on the worker thread. A failing call throws out of here, leaving earlier arrays
		/// filled and later ones empty.
		/// </summary>
		private void bwAddr_DoWork(object sender, DoWorkEventArgs e)
		{
			this.addresses = new Address[0];
			this.users = new UserEntry[0];
			this.groups = new GroupEntry[0];
			this.addressGroups = new Libms2.Model.AddressGroup[0];

			// Progress goes 0, 25, 50, 75, 99, one step per finished stage.
			bwAddr.ReportProgress(0);
			this.addresses = client.GetAddressesAsync()
			                       .AwaitAndReturn();
			bwAddr.ReportProgress(25);
			this.users = client.GetUsersAsync()
			                   .AwaitAndReturn();
			bwAddr.ReportProgress(50);
			this.groups = client.GetGroupsAsync()
			                    .AwaitAndReturn();
			bwAddr.ReportProgress(75);
			// Groups are built from users whose group_id matches, so a group with no users gets an
			// empty address array.
			this.addressGroups = this.groups
				.Select(group => new Libms2.Model.AddressGroup {
					name = group.common_name,
					addresses = this.users.Where(user => user.group_id == group.id)
					          .Select(user => new Address {
						          first_name = user.first_name,
						          family_name = user.family_name,
						          post = user.post,
						          email = user.email,
					          })
					          .ToArray(),
				})
				.ToArray();
			bwAddr.ReportProgress(99);
		}

		/// <summary>
		/// Runs on the UI thread. The refresh button and progress indicators are reset whether the
		/// load succeeded or failed.
		/// </summary>
		private void bwAddr_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			bRefr.Enabled = true;
			pbWip.Hide();
			panelWorkInProgress.Hide();

			// The form may already be closed, for example by the disconnect subscription, while
			// the worker ran.
			if (this.IsDisposed) return;

			if (e.Error == null) {
				CategorySelected();
			} else {
				MessageBox.Show(this, strings.AddrbookQueryFailed, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Take(1) yields zero or one category, so the foreach loops that use it do nothing when no
		/// category row is selected.
		/// </summary>
		private IEnumerable<AddressCategory> selectedCategory =>
			gvCat.SelectedRows
				.Cast<DataGridViewRow>()
				.Select(row => row.DataBoundItem)
				.Cast<AddressCategory>()
				.Take(1);

		/// <summary>
		/// OK stays disabled until gvEnt_SelectionChanged finds an entry with an address. Columns
		/// are cleared before rebinding so the new data never meets the previous category's
		/// columns.
		/// </summary>
		private void CategorySelected()
		{
			bOk.Enabled = false;
			foreach (var cat in selectedCategory) {
				gvEnt.Columns.Clear();
				entBindingSource.DataSource = cat.getFilteredEntries(tbFilter.Text);
				cat.buildGrid(gvEnt);
			}
		}

		private void gvCat_SelectionChanged(object sender, EventArgs e)
		{
			CategorySelected();
		}

		private void bOk_Click(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Read by the caller after the dialog returns OK, which the OK button, Enter or a
		/// double-click produce.
		/// </summary>
		public AddressEntry[] SelectedEntries { get; set; }

		/// <summary>
		/// Entries with a blank メールアドレス are dropped: a selected group of 3 members where one has no
		/// mail address yields 2 entries.
		/// </summary>
		private void gvEnt_SelectionChanged(object sender, EventArgs e)
		{
			this.SelectedEntries =
				selectedCategory
					.SelectMany(cat => cat.getSelectedEntries())
					.Where(entry => !String.IsNullOrWhiteSpace(entry.メールアドレス))
					.ToArray();
			bOk.Enabled = SelectedEntries.Any();
		}

		private void bRefr_Click(object sender, EventArgs e)
		{
			// Without a client there is nothing to fetch. The IsBusy check prevents RunWorkerAsync
			// from throwing when a load is already running.
			if (client == null) {
				return;
			}
			if (bwAddr.IsBusy) {
				return;
			}
			gvEnt.Select();
			bRefr.Enabled = false;
			pbWip.Show();
			panelWorkInProgress.Show();
			bwAddr.RunWorkerAsync();
		}

		/// <summary>
		/// Only the data source changes: the category and its columns stay the same while the
		/// filter text changes.
		/// </summary>
		private void tbFilter_TextChanged(object sender, EventArgs e)
		{
			foreach (var cat in selectedCategory) {
				entBindingSource.DataSource = cat.getFilteredEntries(tbFilter.Text);
			}
		}

		private void tbFilter_KeyDown(object sender, KeyEventArgs e)
		{
			// Plain Enter moves focus to the entry grid; SuppressKeyPress keeps the key from
			// reaching the text box.
			if (e.KeyCode == Keys.Return && !e.Alt && !e.Control && !e.Shift) {
				e.SuppressKeyPress = true;
				e.Handled = true;
				gvEnt.Select();
			}
		}

		private void gvEnt_KeyDown(object sender, KeyEventArgs e)
		{
			// Plain Enter accepts the dialog only when OK is enabled, meaning some selected entry
			// has a mail address.
			if (e.KeyCode == Keys.Return && !e.Alt && !e.Control && !e.Shift) {
				e.SuppressKeyPress = true;
				e.Handled = true;
				if (bOk.Enabled) {
					DialogResult = DialogResult.OK;
					Close();
				}
			}
		}

		private void gvCat_KeyDown(object sender, KeyEventArgs e)
		{
			// Plain Enter is swallowed so the category grid does not act on it, for example by
			// moving to the next row.
			if (e.KeyCode == Keys.Return && !e.Alt && !e.Control && !e.Shift) {
				e.SuppressKeyPress = true;
				e.Handled = true;
			}
		}

		private void gvEnt_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			// A double-click accepts the dialog under the same condition as the OK button's
			// enabled state.
			if (bOk.Enabled) {
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void tlpC_Paint(object sender, PaintEventArgs e)
		{
		}

		private void bwAddr_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// ProgressBar.Value throws if set above Maximum, so the reported percentage is clamped
			// to it.
			pbWip.Value = Math.Min(pbWip.Maximum, e.ProgressPercentage);
		}

		private void AddrForm_FormClosed(object sender, FormClosedEventArgs e)
		{
		}
	}
}
