/*
 * Holds one node of a display tree: an untyped id, a caption, check and expand flags, a parent
 * link, child nodes and the source object it came from. Only Caption and IsExpanded raise
 * PropertyChanged, so a bound view updates when those change. Setting Id, IsChecked, Parent or the
 * Children reference after binding sends no notification. Adds and removes inside Children are
 * still observed, because it is an ObservableCollection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PelroLor.UserCtrl
{
    public class LVDisplayItemModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The id is boxed; the tree controls compare it by its ToString text or by object.Equals,
        /// so its runtime type matters.
        /// </summary>
        protected object id;
        protected string caption;
        protected bool isChecked;
        protected bool isExpanded;
        protected LVDisplayItemModel parent;
        protected ObservableCollection<LVDisplayItemModel> children = new ObservableCollection<LVDisplayItemModel>();
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ID
        /// </summary>
        public object Id
        {
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// 标题
        /// </summary>
        public string Caption
        {
            get { return caption; }
            set
            {
                caption = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Caption"));
                }
            }
        }
        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; }
        }

        /// <summary>
        /// 是否展开
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsExpanded"));
                }
            }
        }

        public LVDisplayItemModel Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public ObservableCollection<LVDisplayItemModel> Children
        {
            get { return children; }
            set { children = value; }
        }

        public object Tag { get; set; }//保存对象
        public Type TagType { get; set; }
    }
}
