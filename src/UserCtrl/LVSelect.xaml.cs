/*
 * Builds a multi-select tree of LVDisplayItemModel nodes from a flat list and returns the ids of
 * checked nodes as one comma-separated string. Roots are the items whose parent id is the default
 * value of the id type, and children are attached recursively by matching parent ids.
 * ItemsSourceData and SelId read straight from the inner tree view, while GetSelId walks the
 * private list, so it needs SetItemsSourceData to have run.
 */
using ImTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace PelroLor.UserCtrl
{
    public partial class LVSelect : UserControl
    {
        /// <summary>
        /// 数据集合
        /// </summary>
        private List<LVDisplayItemModel> list;

        /// <summary>
        /// DataContext
        /// </summary>
        public IList<LVDisplayItemModel> ItemsSourceData
        {
            get
            {
                // The as cast yields null when ItemsSource is not an IList of LVDisplayItemModel,
                // for instance before any data is set.
                return innerTree.ItemsSource as IList<LVDisplayItemModel>;
            }
        }

        /// <summary>
        /// 数据中的自定义项的值
        /// </summary>
        public string SelId
        {
            get
            {
                // Reads the inner tree's Tag as text; this class never sets that Tag itself.
                return innerTree.Tag.ToString();
            }
        }
        public LVSelect()
        {
            InitializeComponent();            
        }

        /// <summary>
        /// 添加数据项
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TId"></typeparam>
        /// <param name="itemsArray"></param>
        /// <param name="captionSelector"></param>
        /// <param name="idSelector"></param>
        /// <param name="parentIdSelector"></param>
        public void SetItemsSourceData<TSource, TId>(IEnumerable<TSource> itemsArray,
                                                     Func<TSource, string> captionSelector,
                                                     Func<TSource, TId> idSelector,
                                                     Func<TSource, TId> parentIdSelector) where TId : IEquatable<TId>
        {
            list = new List<LVDisplayItemModel>();
            // default(TId) marks a root: 0 for int ids, and null for string or other reference
            // ids. With int ids, an item whose parent id is 0 becomes a root.
            foreach (var t in itemsArray.Where(a => object.Equals(default(TId), parentIdSelector(a))))
            {
                LVDisplayItemModel model = new LVDisplayItemModel();
                model.Caption = captionSelector(t).ToString();
                model.Id = idSelector(t);
                model.Tag = t;
                model.TagType = t.GetType();
                list.Add(model);
                this.RecursiveAddChildren<TSource, TId>(model, itemsArray, captionSelector, idSelector, parentIdSelector);
            }
            innerTree.ItemsSource = list;
        }

        /// <summary>
        /// 递归添加子项
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TId"></typeparam>
        /// <param name="parent"></param>
        /// <param name="itemsArray"></param>
        /// <param name="captionSelector"></param>
        /// <param name="idSelector"></param>
        /// <param name="parentIdSelector"></param>
        /// <returns></returns>
        private LVDisplayItemModel RecursiveAddChildren<TSource, TId>(LVDisplayItemModel parent, IEnumerable<TSource> itemsArray,
                                                                    Func<TSource, string> captionSelector,
                                                                    Func<TSource, TId> idSelector,
                                                                    Func<TSource, TId> parentIdSelector)
        {

            // Each node rescans the whole source list for items whose parent id equals its Id by
            // object.Equals.
            foreach (var t in itemsArray.Where(a => object.Equals(parent.Id, parentIdSelector(a))))
            {
                LVDisplayItemModel model = new LVDisplayItemModel();
                model.Caption = captionSelector(t);
                model.Id = idSelector(t);
                model.Tag = t;
                model.TagType = t.GetType();
                model.Parent = parent;
                parent.Children.Add(model);
                this.RecursiveAddChildren<TSource, TId>(model, itemsArray, captionSelector, idSelector, parentIdSelector);
            }

            return parent;
        }

        /// <summary>
        /// 取出当前的Id的字符串集合
        /// </summary>
        /// <returns></returns>
        private string GetChecked(string ret, IList<LVDisplayItemModel> myobj)
        {
            // Walks depth-first in tree order; a checked node's children are skipped, so checking
            // a parent reports only the parent's id.
            foreach (LVDisplayItemModel item in myobj)
            {
                if (item.IsChecked)
                {
                    // Example: with nodes 2 and 5 checked and ret starting empty, the result is
                    // "2,5"; with none checked, it stays empty.
                    if (ret != "")
                    {
                        ret += "," + item.Id.ToString();
                    }
                    else
                    {
                        ret = item.Id.ToString();
                    }
                }
                else
                {
                    if (item.Children.Count > 0)
                    {
                        ret = GetChecked(ret, item.Children);
                    }
                }
            }
                
            
            return ret;
        }
        /// <summary>
        /// 取出选中节点的ID
        /// </summary>
        /// <returns></returns>
        public string GetSelId()
        {
            // Starts from an empty string, so no selection returns an empty string.
            return GetChecked("", list);
        }
    }
}
