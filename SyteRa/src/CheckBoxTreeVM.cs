/*
 * Holds one node of a tri-state checkbox tree for binding. Setting IsChecked to true or false
 * pushes that value down to every descendant, then asks the parent to recompute its state from its
 * children. The recomputation climbs to the root. A parent whose children disagree becomes null
 * (indeterminate).
 */
using System.Collections.Generic;
using SyteRa.ViewModels;

namespace SyteRa
{
    public class CheckBoxTreeVM : ViewModelBased
    {
        public CheckBoxTreeVM() { }
        /// <summary>
        /// Children stay null here, so this node is a leaf until Children is assigned.
        /// </summary>
        public CheckBoxTreeVM(string strName)
        {
            _Name = strName;
        }
        public CheckBoxTreeVM(string strName, string strPath)
        {
            _Name = strName;
            _Path = strPath;
        }
        /// <summary>
        /// The given children get this node as Parent, which lets their check changes reach it.
        /// </summary>
        public CheckBoxTreeVM(string strName, string strPath, List<CheckBoxTreeVM> listChildren)
        {
            _Name = strName;
            _Path = strPath;
            _Children = listChildren;
            SetParent();
        }
        /// <summary>
        /// The public setter always propagates both ways; the parent's own recomputation uses the
        /// private path with child updates off.
        /// </summary>
        public bool? IsChecked
        {
            get { return _IsChecked; }
            set { SetIsChecked(value, true, true); }
        }
        public string Path
        {
            get { return _Path; }
            set
            {
                SetProperty(ref _Path, value);
            }
        }
        public string Name
        {
            get { return _Name; }
            set
            {
                SetProperty(ref _Name, value);
            }
        }
        public List<CheckBoxTreeVM> Children
        {
            get { return _Children; }
            set
            {
                SetProperty(ref _Children, value);
                // New children must point back to this node, or their changes would never update
                // its state.
                SetParent();
            }
        }
        public CheckBoxTreeVM Parent
        {
            get { return _Parent; }
            set
            {
                SetProperty(ref _Parent, value);
            }
        }

        /// <summary>
        /// Returning on an unchanged value ends the recursion. A child set by its parent does
        /// nothing further once it already holds the value. Null is never pushed down, so an
        /// indeterminate parent leaves its children as they are. Children are set with
        /// bUpdateParent false, so they don't each recompute this node midway. The parent is
        /// updated once after all descendants hold the new value.
        /// </summary>
        private void SetIsChecked(bool? value, bool bUpdateChildren, bool bUpdateParent)
        {
            if (value == _IsChecked)
                return;
            _IsChecked = value;
            if (bUpdateChildren && _IsChecked.HasValue && Children != null)
                Children.ForEach(c => c.SetIsChecked(_IsChecked, true, false));
            if (bUpdateParent && Parent != null)
                Parent.UpdateCheckState();
            OnPropertyChanged("IsChecked");
        }
        /// <summary>
        /// Takes the first child's value and switches to null at the first child that differs. For
        /// example, children true, true, false give null; three trues give true. Child updates are
        /// off, so a computed null or value is not pushed back into the children.
        /// </summary>
        private void UpdateCheckState()
        {
            bool? state = null;
            for (int i = 0; i < Children.Count; ++i)
            {
                bool? current = Children[i].IsChecked;
                if (i == 0)
                    state = current;
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            SetIsChecked(state, false, true);
        }
        private void SetParent()
        {
            if (Children != null)
                Children.ForEach(ch => ch.Parent = this);
        }
        private List<CheckBoxTreeVM> _Children;
        private CheckBoxTreeVM _Parent;
        /// <summary>
        /// Nodes start unchecked, never indeterminate.
        /// </summary>
        private bool? _IsChecked = false;
        private string _Path = string.Empty;
        private string _Name = string.Empty;
    }
}
