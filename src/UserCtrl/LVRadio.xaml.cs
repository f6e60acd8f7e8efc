/*
 * Builds a single-choice tree of LVRadioItemModel nodes from a flat list and reads back the
 * checked node. SetItemsSourceData links items by parent id, starting from those whose parent
 * equals rootId. It checks every node whose id text equals selId and expands that node's parent.
 * GetSelId walks the same list depth-first and returns the first checked node's id and caption, so
 * it needs SetItemsSourceData to have run.
 */
using ImTools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// LVRadio.xaml 的交互逻辑
    /// </summary>
    public partial class LVRadio : UserControl
    {
        public LVRadio()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Root nodes, rebuilt by each SetItemsSourceData call and searched by GetSelId.
        /// </summary>
        private ObservableCollection<LVRadioItemModel> list;

        /// <summary>
        /// 添加数据项
        /// </summary>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TId"></typeparam>
        /// <param name="itemsArray"></param>
        /// <param name="captionSelector"></param>
        /// <param name="idSelector"></param>
        /// <param name="parentIdSelector"></param>
        /// <param name="rootId"></param>
        public void SetItemsSourceData<TSource, TId>(IEnumerable<TSource> itemsArray,
                                                     Func<TSource, string> captionSelector,
                                                     Func<TSource, TId> idSelector,
                                                     Func<TSource, TId> parentIdSelector,
                                                     string rootId,
                                                     string selId) where TId : IEquatable<TId>
        {
            list = new ObservableCollection<LVRadioItemModel>();
            foreach (var t in itemsArray.Where(a => object.Equals(rootId, parentIdSelector(a))))
            {
                LVRadioItemModel model = new LVRadioItemModel();
                model.Caption = captionSelector(t).ToString();
                model.Id = idSelector(t);
                model.Tag = t;
                model.TagType = t.GetType();
                // The id is matched to selId as text, so Id 12 matches "12".
                if (model.Id.ToString() == selId)
                {
                    model.IsChecked = true;
                    if (model.Parent != null)
                    {
                        model.Parent.IsExpanded = true;
                    }
                }
                list.Add(model);
                // selId is passed down so that a matching node at any depth is checked.
                this.RecursiveAddChildren<TSource, TId>(model, itemsArray, captionSelector, idSelector, parentIdSelector, selId);
            }

            LVRadioItemModel firstModel = list.FindFirst(item => item.Id == selId);
            if (firstModel != null)
            {
                firstModel.IsChecked = true;
            }

            // ItemsSource is assigned only after the whole tree is built, so it appears with the
            // chosen node already checked.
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
        private LVRadioItemModel RecursiveAddChildren<TSource, TId>(LVRadioItemModel parent, IEnumerable<TSource> itemsArray,
                                                                    Func<TSource, string> captionSelector,
                                                                    Func<TSource, TId> idSelector,
                                                                    Func<TSource, TId> parentIdSelector, string selId)
        {

            // Parent is assigned before the selId test, so a matching child's parent is expanded
            // here.
            foreach (var t in itemsArray.Where(a => object.Equals(parent.Id, parentIdSelector(a))))
            {
                LVRadioItemModel model = new LVRadioItemModel();
                model.Caption = captionSelector(t);
                model.Id = idSelector(t);
                model.Tag = t;
                model.TagType = t.GetType();
                model.Parent = parent;
                if (model.Id.ToString() == selId)
                {
                    model.IsChecked = true;
                    if (model.Parent != null)
                    {
                        model.Parent.IsExpanded = true;
                    }
                }
                parent.Children.Add(model);
                this.RecursiveAddChildren<TSource, TId>(model, itemsArray, captionSelector, idSelector, parentIdSelector, selId);
            }

            return parent;
        }
        /// <summary>
        /// Returns an ArrayList of two strings, id then caption. "0" and "" mean nothing is
        /// checked, so a node whose id text is "0" also reads as no selection.
        /// </summary>
        private ArrayList GetChecked(ObservableCollection<LVRadioItemModel> myobj)
        {
            ArrayList retArr = new ArrayList() { "0", "" };

            foreach (LVRadioItemModel item in myobj)
            {
                // A checked node ends the search; its own children are not visited.
                if (item.IsChecked)
                {
                    retArr[0] = item.Id.ToString();
                    retArr[1] = item.Caption; 
                }
                else
                {
                    if (item.Children.Count > 0)
                    {
                        // The subtree's result replaces retArr; when nothing under it is checked,
                        // it comes back as "0" and the loop continues. Example: with roots A and
                        // B, where A is unchecked and has a checked child C, the result is C's id
                        // and caption, and B is never examined.
                        retArr = GetChecked(item.Children);
                    }
                }
                if (retArr[0].ToString() != "0") { break; }
            }
            return retArr;
        }
        /// <summary>
        /// 取出选中节点的ID和标题
        /// </summary>
        /// <returns></returns>
        public ArrayList GetSelId()
        {
           return GetChecked(list);
        }
    }
}
