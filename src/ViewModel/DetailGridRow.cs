/*
 * A row of a grouped detail grid that forms a tree: group headers keep child rows in
 * ChildrenHeaders, and each row points back through Parent. Toggling a header flips it, sets its
 * direct children to the same state, and raises ExpandChanged. ItemCount and CountChilds total the
 * leaf rows below a header. Flatten lists a subtree depth-first, and ExpandParents opens every
 * ancestor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SymeRex.Model;

namespace SymeRex.ViewModel {
    public class DetailGridRow : ViewModelBase {
        /// <summary>
        /// Raised after each toggle with null event args, so handlers already see the new
        /// IsExpanded value.
        /// </summary>
        public EventHandler ExpandChanged;
        private bool _isExpanded = true;
        /// <summary>
        /// Read only by ItemCount while this row is a collapsed header.
        /// </summary>
        private int _itemCount;

        private bool _selected;

        public DetailGridRow() {
            ExpandCommand = new RelayCommand(SwitchExpand);
            ChildrenHeaders = new List<DetailGridRow>();
        }

        /// <summary>
        /// Only direct children are set, because the IsExpanded setter does not recurse into
        /// grandchildren.
        /// </summary>
        private void SwitchExpand() {
            IsExpanded = !IsExpanded;
            foreach (var childrenHeader in ChildrenHeaders) {
                childrenHeader.IsExpanded = IsExpanded;
            }

            ExpandChanged?.Invoke(this, null);
        }

        #region Properties
        public bool Selected {
            get => _selected;
            set {
                _selected = value;
                RaisePropertyChanged("Selected");
            }
        }
        /// <summary>
        /// Leaves and root headers are 0, and each header level adds one: header A with no parent
        /// is 0, its child header B is 1, and B's child header C is 2.
        /// </summary>
        public int Depth {
            get {
                if (IsGroupHeader == false || Parent == null) {
                    return 0;
                }

                return Parent.Depth + 1;
            }
        }
        public string GroupTitle { get; set; }
        public string GroupKind { get; set; }
        public bool IsGroupHeader { get; set; }
        /// <summary>
        /// A collapsed header returns the stored count and a leaf returns 1. An expanded header
        /// sums its children, with null children counting as 0: two leaves plus a collapsed header
        /// holding 5 gives 7. An InvalidOperationException during the sum gives 0.
        /// </summary>
        public int ItemCount {
            get {
                if (IsGroupHeader && IsExpanded == false) {
                    return _itemCount;
                }

                if (IsGroupHeader == false) {
                    return 1;
                }
                try {
                return ChildrenHeaders.Sum(childrenHeader => childrenHeader == null ? 0 : childrenHeader.ItemCount);
                } catch(InvalidOperationException) {};
                return 0;
            }
            set => _itemCount = value;
        }

        /// <summary>
        /// Ignores expansion and the stored count and recurses down to the leaves, so a header with
        /// no children gives 0.
        /// </summary>
        public int CountChilds() {
            if (IsGroupHeader == false) {
                return 1;
            }
            try {
                return ChildrenHeaders.Sum(childrenHeader => childrenHeader == null ? 0 : childrenHeader.CountChilds());
            } catch(InvalidOperationException) {
                return 0;
            }
        }
        public ICommand ExpandCommand { get; set; }
        public TimelineEventType Protocol { get; set; }
        public bool HasProtocol => Protocol != null;
        public bool IsExpanded {
            get => _isExpanded;
            set {
                _isExpanded = value;
                RaisePropertyChanged("IsExpanded");
            }
        }
        public DetailGridRow Parent { get; set; }
        public List<DetailGridRow> ChildrenHeaders { get; private set; }
        #endregion

        /// <summary>
        /// With headerOnly set, a non-header row returns an empty list. Otherwise this row comes
        /// before its descendants in depth-first order, and children are flattened with the default
        /// flag.
        /// </summary>
        public IList<DetailGridRow> Flatten(bool headerOnly = false) {
            var items = new List<DetailGridRow>();
            if (headerOnly && !IsGroupHeader) {
                return items;
            }

            items.Add(this);
            foreach (var childrenHeader in ChildrenHeaders) {
                items.AddRange(childrenHeader.Flatten());
            }

            return items;
        }

        /// <summary>
        /// Expands every ancestor up to the root but leaves this row's own state unchanged.
        /// </summary>
        public void ExpandParents() {
            if (Parent == null) {
                return;
            }

            Parent.IsExpanded = true;
            Parent.ExpandParents();
        }
    }
}
