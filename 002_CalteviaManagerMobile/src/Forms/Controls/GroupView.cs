/*
 * Shows a bound collection of items as major groups, each optionally split into minor groups, with
 * one collapsible container of item views per group; subclasses supply the group counts, labels
 * and sort functions. Setting ItemsSource rebuilds everything: the group view models filter the
 * items, then controls are built with their visibility bound to those models. Later Add and Reset
 * events from an observable source are passed to the group models, whose own events make the
 * containers create or drop item views. With DynamicPopulation, a container first builds up to 15
 * item views and queues the rest. Queued items are released in batches of 15 when the container
 * becomes visible or when scrolling of MyScrollView nears its last built item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Caltevia.Manager.Mobile.Forms.Xaml;
using Xamarin.Forms;

namespace Caltevia.Manager.Mobile.Forms.Controls {
	/// <summary>
	/// Subclasses must keep MinorGroups at least MajorGroups long with each entry at least 1, make
	/// SortMajor return a major index, and make SortMinor return an index below that major group's
	/// minor count.
	/// </summary>
	public abstract class GroupView<TItem> : StackLayout where TItem : class, ITappableVM {
		/// <summary>
		/// Read in OnParentSet to hook scrolling, so it must be set before the view gets its
		/// parent.
		/// </summary>
		public static readonly BindableProperty MyScrollViewProperty = BindableProperty.Create(
			nameof(MyScrollView),
			typeof(ScrollView),
			typeof(GroupView<TItem>));
		/// <summary>
		/// Only read when containers are built, so a change takes effect at the next ItemsSource
		/// rebuild.
		/// </summary>
		public static readonly BindableProperty DynamicPopulationProperty = BindableProperty.Create(
			nameof(DynamicPopulation),
			typeof(bool),
			typeof(GroupView<TItem>),
			default(bool));
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
			nameof(ItemsSource),
			typeof(IEnumerable),
			typeof(GroupView<TItem>),
			null,
			propertyChanged: OnItemsSourceChanged);
		public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
			nameof(ItemTemplate),
			typeof(DataTemplate),
			typeof(GroupView<TItem>));


		/// <summary>
		/// Passed as the minor index of a container that stands for a whole major group with no
		/// minor split.
		/// </summary>
		public const int InvalidGroup = -1;

		/// <summary>
		/// Size of both the first batch a container builds and each later batch taken from its
		/// queue.
		/// </summary>
		public const int InitialItemCountForDynamicPopulation = 15;
		/// <summary>
		/// A batch loads once the last built item's top is more than 100 units above the viewport's
		/// bottom edge.
		/// </summary>
		public const int DynamicPopulationSensitivity = -100;

		/// <summary>
		/// Indexed by major group number; set to null by DestroyControls so that CreateControls
		/// allocates a fresh array.
		/// </summary>
		protected StackLayout[] MajorViews;
		protected GroupViewVM[] majorGroupVMs;

		public ScrollView MyScrollView {
			get => (ScrollView)GetValue(MyScrollViewProperty);
			set => SetValue(MyScrollViewProperty, value);
		}

		public bool DynamicPopulation {
			get => (bool)GetValue(DynamicPopulationProperty);
			set => SetValue(DynamicPopulationProperty, value);
		}

		public IEnumerable ItemsSource {
			get => (IEnumerable)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		public DataTemplate ItemTemplate {
			get => (DataTemplate)GetValue(ItemTemplateProperty);
			set => SetValue(ItemTemplateProperty, value);
		}

		protected abstract int MajorGroups { get; }
		protected abstract int[] MinorGroups { get; }
		protected abstract string GetMinorLabel(int majorGroup, int minorGroup);
		protected abstract string GetMajorItemsMissingLabel(int majorGroup);
		protected abstract int SortMajor(TItem item);
		protected abstract int SortMinor(TItem item, int major);

		private IEnumerable<TItem> BoundItems { get; set; }

		protected GroupView() {
			Spacing = 0;
		}

		/// <summary>
		/// Subscribes only if MyScrollView is already set; a later change to MyScrollView is not
		/// picked up here.
		/// </summary>
		protected override void OnParentSet() {
			base.OnParentSet();

			if (MyScrollView != null) {
				MyScrollView.Scrolled += MyScrollView_Scrolled;
			}
		}

		/// <summary>
		/// ScrollY is captured before the 300 ms wait, so each container is judged against the
		/// position at the moment of the event.
		/// </summary>
		private async void MyScrollView_Scrolled(object sender, ScrolledEventArgs e) {
			double scrollPosition = e.ScrollY;

			await Task.Delay(300);
			for (int major = 0; major < MajorGroups; major++) {
				if (MinorGroups[major] == 1) {
					// Single-minor major views are themselves containers, so their ItemsOffset
					// stays at its default of 0.
					if (((CollapsibleItemContainer)MajorViews[major]).OnScrolled(new CollectionControlScrolledEventArgs {
						HeightAvailable = MyScrollView.Height,
						ScrollTop = scrollPosition,
					})) {

					}
				} else {
					// OfType skips separators and the empty-group label, so index minor matches
					// the minor group order in which containers were added.
					CollapsibleItemContainer[] minors = MajorViews[major].Children.OfType<CollapsibleItemContainer>().ToArray();
					for (int minor = 0; minor < MinorGroups[major]; minor++) {
						CollapsibleItemContainer po = minors[minor];
						po.OnScrolled(new CollectionControlScrolledEventArgs {
							HeightAvailable = MyScrollView.Height,
							ScrollTop = scrollPosition,
							ItemsOffset = po.Y
						});
					}
				}
			}
		}

		/// <summary>
		/// Closes every other major group and opens the given one; each major view's IsVisible is
		/// bound to IsOpen, so only that group shows. An index outside the group range throws.
		/// </summary>
		protected void ShowMajorView(int viewNumber) {
			for (int i = 0; i < MajorGroups; i++) {
				if (i == viewNumber) {
					continue;
				}

				majorGroupVMs[i].IsOpen = false;
			}
			majorGroupVMs[viewNumber].IsOpen = true;
		}

		/// <summary>
		/// A null source only detaches from the old collection and leaves the current controls in
		/// place.
		/// </summary>
		private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue) {
			var gv = (GroupView<TItem>)bindable;
			if (newValue == null) {
				gv.UnsubscribeFromChanges(oldValue);
				return;
			}

			if (!(newValue is IEnumerable<TItem>)) {
				throw new InvalidOperationException("TaskView items source needs to be enumerable of TItem objects!");
			}

			// The order matters: the group models need BoundItems, and the controls need the
			// models.
			gv.BoundItems = (IEnumerable<TItem>)newValue;
			gv.UnsubscribeFromChanges(oldValue);
			gv.DestroyControls();
			gv.SubscribeToChanges(newValue);
			gv.CreateMajorGroupVMs();
			gv.CreateControls();
			gv.OnControlsCreated();
		}

		/// <summary>
		/// Runs after every rebuild from a new items source; the first major group is open then.
		/// </summary>
		protected virtual void OnControlsCreated() {
		}

		private void UnsubscribeFromChanges(object oldValue) {
			if (oldValue is INotifyCollectionChanged oldObservable) {
				oldObservable.CollectionChanged -= Observable_CollectionChanged;
			}
		}

		private void SubscribeToChanges(object newValue) {
			if (newValue is INotifyCollectionChanged newObservable) {
				newObservable.CollectionChanged += Observable_CollectionChanged;
			}
		}

		/// <summary>
		/// Every major model receives all new items and filters them itself; actions other than Add
		/// and Reset are ignored.
		/// </summary>
		private void Observable_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			if (e.Action == NotifyCollectionChangedAction.Add) {
				var newTasks = e.NewItems.Cast<TItem>().ToList();
				foreach (var mgvm in majorGroupVMs) {
					mgvm?.Add(newTasks);
				}
				return;
			}
			if (e.Action == NotifyCollectionChangedAction.Reset) {
				foreach (var mgvm in majorGroupVMs) {
					mgvm?.Clear();
				}
			}
		}

		/// <summary>
		/// Requires at least one major group, since group 0 is opened at the end.
		/// </summary>
		private void CreateMajorGroupVMs() {
			majorGroupVMs = new GroupViewVM[MajorGroups];
			for (int i = 0; i < MajorGroups; i++) {
				if (MinorGroups[i] < 1) {
					throw new ArgumentException("Minor group count cannot be less than 1", nameof(MinorGroups));
				}

				if (MinorGroups[i] == 1) {
					// A per-iteration copy makes each filter compare against its own index, not
					// the loop variable's final value.
					int currentGroupIndex = i;
					majorGroupVMs[i] = new GroupViewMajorGroupVM(BoundItems, itm => SortMajor(itm) == currentGroupIndex);
				} else {
					int currentGroupIndex = i;
					majorGroupVMs[i] = new GroupViewMinorGroupContainerVM(i, MinorGroups[i], BoundItems, itm => SortMajor(itm) == currentGroupIndex, SortMinor);
				}
			}
			majorGroupVMs[0].IsOpen = true;
		}

		/// <summary>
		/// Clearing Children also drops the empty-group labels and separators.
		/// </summary>
		private void DestroyControls() {
			MajorViews = null;
			Children.Clear();
		}

		private void CreateControls() {
			if (MajorViews == null) {
				MajorViews = new StackLayout[MajorGroups];
			}

			for (int i = 0; i < MajorGroups; i++) {
				if (MinorGroups[i] == 1) {
					CreateMajorGroupControl(i);
				} else if (MinorGroups[i] > 1) {
					CreateMinorGroupContainerControl(i);
				}
			}
		}

		/// <summary>
		/// Builds a headerless container (null header text hides the heading) that stands for the
		/// whole major group.
		/// </summary>
		private void CreateMajorGroupControl(int majorGroupIndex) {
			if (MajorViews[majorGroupIndex] != null) {
				return;
			}

			MajorViews[majorGroupIndex] = new CollapsibleItemContainer(
				majorGroupIndex,
				InvalidGroup,
				null,
				majorGroupVMs[majorGroupIndex], ItemTemplate, DynamicPopulation) {
					Orientation = StackOrientation.Vertical,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.StartAndExpand,
					IsOpen = true,
					Margin = new Thickness(0, 0, 0, 0),
					Padding = new Thickness(0, 0, 0, 0),
					BackgroundColor = CalteviaMobileTheme.ContentBackground
				};

			MajorViews[majorGroupIndex].BindingContext = majorGroupVMs[majorGroupIndex];
			// Replaces the container's own ItemCount-based visibility binding, so a major view
			// shows or hides only by its model's IsOpen.
			MajorViews[majorGroupIndex].SetBinding(IsVisibleProperty, new Binding(nameof(GroupViewVM.IsOpen)));
			Children.Add(MajorViews[majorGroupIndex]);

			AddMajorItemsMissingLabel(majorGroupIndex);
		}

		/// <summary>
		/// Added inside the major view, so the label is hidden along with it whenever that group is
		/// closed.
		/// </summary>
		private void AddMajorItemsMissingLabel(int majorGroupIndex) {
			Label lbl = new Label { Text = GetMajorItemsMissingLabel(majorGroupIndex) };
			lbl.HorizontalOptions = LayoutOptions.FillAndExpand;
			lbl.VerticalOptions = LayoutOptions.FillAndExpand;
			lbl.HorizontalTextAlignment = TextAlignment.Center;
			lbl.VerticalTextAlignment = TextAlignment.Center;
			lbl.FontAttributes = FontAttributes.Italic;
			lbl.Margin = new Thickness(0, 25, 0, 0);
			lbl.BackgroundColor = CalteviaMobileTheme.EmptyBackground;
			// The explicit source points at the major model, whose ItemCount covers all of that
			// major group's minor groups.
			lbl.SetBinding(
				IsVisibleProperty,
				new Binding(
					nameof(GroupViewVM.ItemCount),
					converter: new IsZeroToBooleanConverter(),
					source: majorGroupVMs[majorGroupIndex]));
			MajorViews[majorGroupIndex].Children.Add(lbl);
		}

		/// <summary>
		/// The model cast holds because CreateMajorGroupVMs builds a minor container model for
		/// every group with more than one minor group.
		/// </summary>
		private void CreateMinorGroupContainerControl(int majorGroupIndex) {
			if (MajorViews[majorGroupIndex] != null) {
				return;
			}

			MajorViews[majorGroupIndex] = new StackLayout {
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Spacing = 0
			};
			MajorViews[majorGroupIndex].BindingContext = majorGroupVMs[majorGroupIndex];
			MajorViews[majorGroupIndex].SetBinding(IsVisibleProperty, new Binding(nameof(GroupViewVM.IsOpen)));

			// Separators go only between consecutive containers; after the loop the first minor
			// group is opened.
			for (int minorGroup = 0; minorGroup < MinorGroups[majorGroupIndex]; minorGroup++) {
				var currentContainer = new CollapsibleItemContainer(
					majorGroupIndex, minorGroup, GetMinorLabel(majorGroupIndex, minorGroup),
					((GroupViewMinorGroupContainerVM)majorGroupVMs[majorGroupIndex]).MinorGroups[minorGroup], ItemTemplate, DynamicPopulation);

				MajorViews[majorGroupIndex].Children.Add(currentContainer);

				if (minorGroup != MinorGroups[majorGroupIndex] - 1) {
					AddMajorViewGroupSeparator(majorGroupIndex, currentContainer);
				}
			}
			((GroupViewMinorGroupContainerVM)majorGroupVMs[majorGroupIndex]).MinorGroups[0].IsOpen = true;

			Children.Add(MajorViews[majorGroupIndex]);

			AddMajorItemsMissingLabel(majorGroupIndex);
		}

		/// <summary>
		/// The separator's visibility follows the container above it, so a separator shows only
		/// while that minor group has items.
		/// </summary>
		private void AddMajorViewGroupSeparator(int majorGroupIndex, CollapsibleItemContainer container) {
			SeparatorView separator = new SeparatorView();
			MajorViews[majorGroupIndex].Children.Add(separator);
			container.SetMySeparator(separator);
		}

		/// <summary>
		/// Renders one group model's items; with dynamic population it builds item views lazily
		/// from a queue as the group becomes visible or is scrolled near.
		/// </summary>
		[DebuggerDisplay("CollapsibleItemContainer, major:{majorViewIndex} minor:{minorViewIndex} ({headerText})")]
		protected class CollapsibleItemContainer : CollapsableView {
			private GroupViewVM items;
			readonly int majorViewIndex;
			readonly int minorViewIndex;
			private readonly StackLayout spinner = new StackLayout();
			/// <summary>
			/// Items received but not yet turned into views, in arrival order.
			/// </summary>
			private Queue<TItem> uncreatedItemsQueue = new Queue<TItem>();
			private string headerText;
			private DataTemplate itemTemplate;
			private readonly bool useDynamicPopulation;
			/// <summary>
			/// Counts item views created, not separators; reset to 0 on Reset.
			/// </summary>
			private int realItemCount;

			/// <summary>
			/// The model's current items are replayed as one Add event at the end of construction,
			/// so they go through the same batching as later additions.
			/// </summary>
			public CollapsibleItemContainer(int majorViewIndex, int minorViewIndex, string headerText, GroupViewVM items, DataTemplate itemTemplate, bool useDynamicPopulation = false) {
				this.majorViewIndex = majorViewIndex;
				this.minorViewIndex = minorViewIndex;
				this.headerText = headerText;
				this.items = items;
				this.itemTemplate = itemTemplate;
				this.useDynamicPopulation = useDynamicPopulation;

				this.BackgroundColor = CalteviaMobileTheme.ContentBackground;

				items.PropertyChanged += Items_PropertyChanged;
				items.CollectionChanged += Items_CollectionChanged;
				SetupBindings(items);
				if (!String.IsNullOrEmpty(headerText)) {
					CreateHeaderControls(this.headingStack, headerText, items);
				} else {
					this.headingStack.IsVisible = false;
				}

				SetupSpinner();
				Padding = new Thickness(0, 5);
				// The items the group already holds are shown as if they had just been added.
				Items_CollectionChanged(items, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items.Items.ToList()));
			}

			/// <summary>
			/// Sets spinner visibility right away from the current IsOpen state and again on every
			/// open or close.
			/// </summary>
			private void SetupSpinner() {
				this.spinner.Children.Add(new ActivityIndicator { IsRunning = true });
				IsOpenChanged += OnIsOpenChanged;
				OnIsOpenChanged(this, new IsOpenChangedEventArgs { IsOpen = IsOpen });
			}

			private void OnIsOpenChanged(object sender, IsOpenChangedEventArgs args) {
				if (!args.IsOpen) {
					spinner.IsVisible = false;
					return;
				}
				spinner.IsVisible = ShowLoadingSpinner;
			}

			/// <summary>
			/// The spinner is appended when the container gets its parent, which places it after
			/// the heading and content.
			/// </summary>
			protected override void OnParentSet() {
				base.OnParentSet();
				this.Children.Add(spinner);
			}

			/// <summary>
			/// A minor container also needs its parent major view visible; with no View parent it
			/// counts as hidden.
			/// </summary>
			private bool IsVisibleToUser {
				get {
					if (minorViewIndex == InvalidGroup) {
						return IsOpen && IsVisible;
					}

					if (IsOpen && IsVisible) {
						return (Parent as View)?.IsVisible ?? false;
					}

					return false;
				}
			}

			public ScrollView ParentScroll { get; set; }

			private void SetupBindings(GroupViewVM tasks) {
				BindingContext = tasks;
				// Hides the container while its group has no items.
				SetBinding(IsVisibleProperty, new Binding(
					nameof(GroupViewVM.ItemCount),
					converter: new GreaterThanZeroToBooleanConverter()));

				PropertyChanged += OnPropertyChanged;
			}

			/// <summary>
			/// Opening or becoming visible releases one batch of up to 15 queued items; further
			/// batches come from scrolling.
			/// </summary>
			private void OnPropertyChanged(object sender, PropertyChangedEventArgs args) {
				if ((useDynamicPopulation && args.PropertyName == nameof(IsOpen)) ||
					args.PropertyName == nameof(IsVisible)) {
					if (IsVisibleToUser && uncreatedItemsQueue.Count > 0) {
						PopulateQueuedItems();
					}
				}
			}

			public void SetMySeparator(SeparatorView separator) {
				separator.SetBinding(IsVisibleProperty, new Binding(
					nameof(GroupViewVM.ItemCount),
					converter: new GreaterThanZeroToBooleanConverter(),
					source: BindingContext));
			}

			/// <summary>
			/// A tap on the heading flips the toggle button, whose two-way binding changes the
			/// model's IsOpen, which Items_PropertyChanged copies back to this container's IsOpen.
			/// </summary>
			private void CreateHeaderControls(StackLayout container, string headerText, GroupViewVM tasks) {
				container.Margin = new Thickness(16.0, 0, 0, 0);
				container.Padding = new Thickness(0);
				container.Spacing = 0;

				var label = new Label {
					Text = headerText,
					FontSize = 16,
					HeightRequest = 44,
					Margin = new Thickness(0),
					TextColor = Color.FromHex("000000"),
					VerticalOptions = LayoutOptions.Center,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.StartAndExpand,
				};
				Header.Add(label);

				var badge = new Badge {
					Margin = new Thickness(0, 14, 0, 14),
				};
				badge.SetBinding(Badge.ValueProperty, nameof(GroupViewVM.ItemCount));
				Header.Add(badge);

				var toggleButton = new OpenCloseButton {
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Center,
					WidthRequest = 16,
					Margin = new Thickness(0, 0, 0, 0),
					Padding = new Thickness(16, 14, 16, 14),
					BindingContext = tasks
				};
				toggleButton.SetBinding(OpenCloseButton.IsToggledProperty,
					new Binding(nameof(tasks.IsOpen), mode: BindingMode.TwoWay));
				Header.Add(toggleButton);

				Command openCloseCommand = new Command(() => {
					toggleButton.IsToggled = !toggleButton.IsToggled;
				});
				container.GestureRecognizers.Add(new TapGestureRecognizer {
					NumberOfTapsRequired = 1,
					Command = openCloseCommand
				});
			}

			/// <summary>
			/// True only while items are queued and the container is open.
			/// </summary>
			public bool ShowLoadingSpinner => (uncreatedItemsQueue?.Count > 0) && IsOpen;

			private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
				if (e.Action == NotifyCollectionChangedAction.Add) {
					IList itemsToAdd = null;

					// A hidden container queues everything; a visible one fills up to 15 views and
					// queues the surplus.
					if (useDynamicPopulation) {
						if (!IsVisibleToUser) {
							AddToUncreatedItemsQueue(e.NewItems);
						} else if (realItemCount < InitialItemCountForDynamicPopulation) {
							itemsToAdd = new List<TItem>();

							// Example: with 10 views built and 8 new items, maxItems is 5, so 5
							// views are created and 3 items are queued.
							int maxItems = InitialItemCountForDynamicPopulation - realItemCount;

							((List<TItem>)itemsToAdd).AddRange(e.NewItems.OfType<TItem>().Take(maxItems));
							AddToUncreatedItemsQueue(e.NewItems.OfType<TItem>().Skip(maxItems).ToList());
						} else {
							AddToUncreatedItemsQueue(e.NewItems);
						}
						UpdateSpinner();
					} else {
						itemsToAdd = e.NewItems;
					}

					if (itemsToAdd != null && itemsToAdd.Count > 0) {
						CreateItemControls(itemsToAdd);
					}
				} else if (e.Action == NotifyCollectionChangedAction.Reset) {
					// Drops item views, their separators, the count and the queue together, so
					// later additions start again from zero.
					Contents.Clear();
					realItemCount = 0;
					uncreatedItemsQueue.Clear();
				}
			}

			private void UpdateSpinner() {
				spinner.IsVisible = ShowLoadingSpinner;
			}

			/// <summary>
			/// A maxItems of 0 means take all; entries that are not TItem are skipped.
			/// </summary>
			private void AddToUncreatedItemsQueue(IList newItems, int maxItems = 0) {
				if (maxItems == 0) {
					maxItems = newItems.Count;
				}
				foreach (TItem o in newItems.OfType<TItem>().Take(maxItems)) {
					uncreatedItemsQueue.Enqueue(o);
				}
			}

			/// <summary>
			/// Takes up to 15 items from the front of the queue, then refreshes the spinner so it
			/// hides when the queue empties.
			/// </summary>
			private void PopulateQueuedItems() {
				var itemsToAdd = new List<TItem>();
				for (int i = 0; i < InitialItemCountForDynamicPopulation; i++) {
					if (uncreatedItemsQueue.Count == 0) {
						break;
					}
					itemsToAdd.Add(uncreatedItemsQueue.Dequeue());
				}

				CreateItemControls(itemsToAdd);
				UpdateSpinner();
			}

			/// <summary>
			/// An indented separator goes before each item view except the first in Contents.
			/// </summary>
			private void CreateItemControls(IList itemsToAdd) {
				foreach (TItem newTask in itemsToAdd) {
					var newItem = (View)itemTemplate.CreateContent();
					newItem.BindingContext = newTask;
					TapHelper.RegisterTapped(newItem, newTask);

					if (Contents.Count > 0) {
						Contents.Add(new SeparatorView {
							Margin = new Thickness(72, 0, 0, 0),
							Padding = new Thickness(0, 0, 0, 0),
						});
					}
					Contents.Add(newItem);
					realItemCount++;
				}
			}

			private void Items_PropertyChanged(object sender, PropertyChangedEventArgs e) {
				if (e.PropertyName == nameof(items.IsOpen)) {
					IsOpen = items.IsOpen;
				}
			}
			
			/// <summary>
			/// Returns true only when a batch was created; closed, hidden or non-dynamic containers
			/// never load here.
			/// </summary>
			internal bool OnScrolled(CollectionControlScrolledEventArgs args) {
				if (!useDynamicPopulation || !IsVisibleToUser) {
					return false;
				}

				if (uncreatedItemsQueue.Count > 0) {
					double previousItemOffset;

					if (Children.Count > 0) {
						double containerOffset = args.ItemsOffset;
						// The ?? applies to the whole sum, so with no last item the offset becomes
						// 0 rather than the container offset.
						previousItemOffset = containerOffset + itemsStack.Children?.LastOrDefault()?.Y ?? 0;
					} else {
						previousItemOffset = args.ItemsOffset;
					}

					// Example: offset 1200, ScrollTop 600, height 700 gives -100, which does not
					// load; ScrollTop 601 gives -101, which loads a batch.
					if (previousItemOffset - args.ScrollTop - args.HeightAvailable < DynamicPopulationSensitivity) {
						PopulateQueuedItems();
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Base group model: holds a group's items and raises ItemCount and collection events as
		/// items are added or cleared.
		/// </summary>
		[DebuggerDisplay("Group isOpen:{isOpen} items:{ItemCount}")]
		protected class GroupViewVM : INotifyPropertyChanged, INotifyCollectionChanged {
			private bool isOpen;
			public bool IsOpen {
				get => isOpen;
				set {
					// Raises PropertyChanged only on a real change, so setting the same value
					// again never loops between the toggle button and the container.
					if (isOpen != value) {
						isOpen = value;
						OnPropertyChanged(nameof(IsOpen));
					}
				}
			}

			public ICollection<TItem> Items { get; protected set; }

			public int ItemCount => Items.Count;

			public event PropertyChangedEventHandler PropertyChanged;
			public event NotifyCollectionChangedEventHandler CollectionChanged;

			public GroupViewVM(ICollection<TItem> items) {
				// A null collection becomes an empty list, so Items is never null after this
				// constructor.
				Items = items ?? new List<TItem>();
			}

			protected GroupViewVM() {
			}

			public virtual void Add(TItem item) {
				Items.Add(item);
				OnPropertyChanged(nameof(ItemCount));
				CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new[] { item }));
			}

			/// <summary>
			/// Adds items one at a time, so subscribers get one Add event per item; returns the
			/// items added.
			/// </summary>
			public virtual IEnumerable<TItem> Add(IList<TItem> newItems) {
				List<TItem> rv = new List<TItem>();
				foreach (var item in newItems) {
					Add(item);
					rv.Add(item);
				}

				return rv;
			}

			/// <summary>
			/// Raises Reset, which makes bound containers drop all their item views.
			/// </summary>
			public virtual void Clear() {
				Items?.Clear();
				OnPropertyChanged(nameof(ItemCount));
				CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			}

			protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// Model for one major group: keeps only the items its filter accepts.
		/// </summary>
		[DebuggerDisplay("GroupMajor isOpen:{isOpen} items:{ItemCount}")]
		protected class GroupViewMajorGroupVM : GroupViewVM {
			private Func<TItem, bool> majorGroupSplitter;

			public GroupViewMajorGroupVM(IEnumerable<TItem> items, Func<TItem, bool> majorGroupSplitter) {
				this.majorGroupSplitter = majorGroupSplitter;
				// Items is a filtered copy of the source at this moment; later changes reach it
				// only through Add.
				Items = items.Where(majorGroupSplitter).ToList();
			}

			/// <summary>
			/// Drops items of other major groups before they reach the base Add, so the returned
			/// list holds only accepted items.
			/// </summary>
			public override IEnumerable<TItem> Add(IList<TItem> newItems) {
				var filtered = newItems.Where(majorGroupSplitter).ToList();
				return base.Add(filtered);
			}
		}

		/// <summary>
		/// Major group model that also spreads its items across minor group models by the minor
		/// sort function.
		/// </summary>
		[DebuggerDisplay("GroupMinorContainer({majorGroupNumber}) isOpen:{isOpen} items:{ItemCount}")]
		protected class GroupViewMinorGroupContainerVM : GroupViewMajorGroupVM {
			private readonly Func<TItem, int, int> minorGroupSplitter;
			private readonly int majorGroupNumber;

			public GroupViewVM[] MinorGroups { get; private set; }

			public GroupViewMinorGroupContainerVM(
				int majorGroupNumber,
				int numberOfMinorGroups,
				IEnumerable<TItem> items,
				Func<TItem, bool> majorGroupSplitter,
				Func<TItem, int, int> minorGroupSplitter) : base(items, majorGroupSplitter) {
				this.minorGroupSplitter = minorGroupSplitter;
				this.majorGroupNumber = majorGroupNumber;

				MinorGroups = new GroupViewVM[numberOfMinorGroups];
				List<TItem>[] tempItems = new List<TItem>[numberOfMinorGroups];
				for (int i = 0; i < numberOfMinorGroups; i++) {
					tempItems[i] = new List<TItem>();
				}
				// A minor index outside the group range throws here while building the lists,
				// whereas Add skips such items.
				foreach (var item in Items) {
					int groupIndex = minorGroupSplitter(item, majorGroupNumber);
					tempItems[groupIndex].Add(item);
				}

				for (int i = 0; i < numberOfMinorGroups; i++) {
					MinorGroups[i] = new GroupViewVM(tempItems[i]);
				}
			}

			/// <summary>
			/// Each accepted item is counted in this model first and then added to its minor group
			/// model.
			/// </summary>
			public override IEnumerable<TItem> Add(IList<TItem> newItems) {
				var added = base.Add(newItems);
				foreach (var newItem in added) {
					int groupIndex = minorGroupSplitter(newItem, majorGroupNumber);
					if (groupIndex >= 0 && groupIndex < MinorGroups.Length) {
						MinorGroups[groupIndex].Add(newItem);
					}
				}

				return added;
			}

			/// <summary>
			/// After clearing, minor groups follow a closed parent into the closed state, and the
			/// first minor group is always reopened.
			/// </summary>
			public override void Clear() {
				base.Clear();
				foreach (var minor in MinorGroups) {
					minor.Clear();
					if (!IsOpen) {
						minor.IsOpen = false;
					}
				}
				MinorGroups[0].IsOpen = true;
			}
		}
	}
}
