/*
 * Lists every hierarchy of the current selection's dimension as a tappable item and reports the
 * tapped one through the messenger. Init must run before the list is bound, since it is what fills
 * Items. ItemClickedCommand publishes a HierarchySelectedMessage and changes neither Items nor the
 * selection.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Pelmerel.Mobile.DeltaMaster.Core.Model.View;
using DeltaMasterApp.Mvx.Core.Messages;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace DeltaMasterApp.Mvx.Core.ViewModels.App.ReportView
{
	public class HierarchyViewModel : MvxViewModel
	{
		#region Private Members

		private readonly IMvxMessenger _messenger;

		private ObservableCollection<HierarchyExt> _items;

		private MvxCommand<HierarchyExt> _itemClickedCommand;

		#endregion

		#region Public Properties

		public ObservableCollection<HierarchyExt> Items
		{
			get { return _items; }
			set { _items = value; RaisePropertyChanged(() => Items); }
		}

		#endregion

		#region Constructor

		public HierarchyViewModel(
				IMvxMessenger messenger)
		{
			_messenger = messenger;
		}

		public void Init(ElementSelection elementSelection)
		{
			// Matching by ID flags the current hierarchy even when it is a different object
			// instance from the entry in the dimension's list.
			this.Items = new ObservableCollection<HierarchyExt>(elementSelection.Hierarchy.Dimension.Hierarchies
				.Select(h => new HierarchyExt() {Hierarchy = h, IsSelected = elementSelection.Hierarchy.ID == h.ID}));
		}

		#endregion

		#region Interface Implementations
		/// <summary>
		/// Created on first access and then cached, so every binding reuses the same command.
		/// </summary>
		public ICommand ItemClickedCommand => _itemClickedCommand = _itemClickedCommand ?? new MvxCommand<HierarchyExt>(h =>
		{
			DoSelectItem(h.Hierarchy);
		});
		#endregion

		private void DoSelectItem(Hierarchy hierarchy)
		{
			_messenger.Publish(new HierarchySelectedMessage(this, hierarchy));
		}
	}
}
