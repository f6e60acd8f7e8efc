/*
 * Builds a tree of LVDisplayItemModel nodes shown in the inner tree view and reports the selected
 * node through SaveData. SetItemsSourceData turns a flat source list into the tree by matching
 * each item's parent id to another item's id, starting from the items whose parent equals rootId.
 * DealTreeNode then adds, renames, moves or deletes single nodes in place. It locates parents by a
 * ';'-delimited path of ids that GetParModel walks from the top level down, so it needs
 * SetItemsSourceData to have filled list first.
 */
using PelroLor.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ImTools;
using static PelroLor.UserCtrl.LVDisplay;

namespace PelroLor.UserCtrl
{
    /// <summary>
    /// LVDisplay.xaml 的交互逻辑
    /// </summary>
    public partial class LVDisplay : UserControl
    { // 数据集合
        /// <summary>
        /// Top-level nodes; because this collection is the bound ItemsSource, adding or removing
        /// here updates the view.
        /// </summary>
        private ObservableCollection<LVDisplayItemModel> list;
        public delegate void DgRefDelegate(object mytag, string pTitle);
        public event DgRefDelegate SaveData;
        public LVDisplay() {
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
        /// <param name="rootId"></param>
        public void SetItemsSourceData<TSource, TId>(IEnumerable<TSource> itemsArray,
                                                     Func<TSource, string> captionSelector,
                                                     Func<TSource, TId> idSelector,
                                                     Func<TSource, TId> parentIdSelector,
                                                     string rootId) where TId : IEquatable<TId>
        {
            list = new ObservableCollection<LVDisplayItemModel>();
            // A node is a root when object.Equals(rootId, parentId) holds; for example, rootId "0"
            // picks every item whose parent id is the string "0". Each root's subtree is then
            // filled recursively.
            foreach (var t in itemsArray.Where(a => object.Equals(rootId, parentIdSelector(a))))
            {
                LVDisplayItemModel model = new LVDisplayItemModel();
                model.Caption = captionSelector(t).ToString();
                model.Id = idSelector(t);
                model.Tag = t;
                model.TagType = t.GetType();
                list.Add(model);
                this.RecursiveAddChildren<TSource, TId>(model, itemsArray, captionSelector, idSelector, parentIdSelector);
            }
            // The collection is replaced wholesale, so any previous tree and its selection are
            // dropped.
            innerTree.ItemsSource = list;
        }
        /// <summary>
        /// 获取当前节点的父节点对象
        /// </summary>
        /// <param name="pars"></param>
        /// <returns></returns>
        private LVDisplayItemModel GetParModel(string pars)
        {
            // An empty path means the top level, which has no parent node.
            if (pars == "")
            {
                return null;
            }

            //开始获取到父级数
            var myarr = FunctionHelp.f_split(pars, ";");
            LVDisplayItemModel oItemPar = null;
            // Ids are compared as text, so a node with Id 7 matches the path piece "7" whatever
            // the id's type.
            IEnumerable<LVDisplayItemModel> myMenu = list.Where(item => item.Id.ToString() == myarr[0].ToString());
            ObservableCollection<LVDisplayItemModel> mySon = new ObservableCollection<LVDisplayItemModel>();
            if (myMenu != null)
            {
                // First throws when no node matches; DealTreeNode catches that and logs it.
                oItemPar = myMenu.First();
            }

            // Walks one level per path piece. Example: path "3;7" takes root 3, then its child 7,
            // and returns node 7. If a level has no children, the walk stops and the deepest node
            // found so far is returned.
            int i = 1;
            while (i < myarr.Count)
            {
                if (myMenu == null) { break; }

                mySon = myMenu.First().Children;

                if (mySon.Count <= 0)
                {
                    break;
                }

                myMenu = mySon.Where(item => item.Id.ToString() == myarr[i].ToString()).ToList();

                if (myMenu != null)
                {
                    oItemPar = myMenu.First();
                }
                i++;
            }
            return oItemPar;
        }
        /// <summary>
        /// 添加、修改、删除节点
        /// </summary>
        /// <param name="flag">1添加2修改0删除</param>
        /// <param name="Id">ID</param>
        /// <param name="Caption">标题</param>
        /// <param name="aa">对象</param>
        /// <param name="pars">原本的父级的ID路径</param>
        /// <param name="parsNew">修改后所敲击的父级的ID路径</param>
        public void DealTreeNode(int flag, string Id, string Caption, object aa, string pars, string parsNew)
        {
            // For an add, this fresh node is the one inserted; for edit and delete it is replaced
            // by the existing node found below.
            LVDisplayItemModel nModel = new LVDisplayItemModel();
            LVDisplayItemModel oItemPar = null;
            try
            {
                oItemPar = GetParModel(pars);
            }
            catch (Exception ex)
            {
                FunctionHelp.Log("Err_GetPar", ex.Message);
                // If the old path cannot be resolved, nothing in the tree is changed.
                return;
            }
            // Edit and delete first find the existing node by Id, either at the top level or among
            // the children of the parent resolved from pars.
            if (flag == 2 || flag == 0)
            {
                IEnumerable<LVDisplayItemModel> myMenu = null;
                if (pars == "")
                {
                    myMenu = list.Where(item => item.Id.ToString() == Id);
                }
                else
                {
                    myMenu = oItemPar.Children.Where(item => item.Id.ToString() == Id);
                }
                if (myMenu != null)
                {
                    nModel = myMenu.First();
                }

                // An edit whose path changed is a move, so the node is detached from its old place
                // here and reattached under the new parent below.
                if (flag == 2 && parsNew != pars)
                {
                    if (pars == "")
                    {
                        list.Remove(nModel);
                    }
                    else
                    {
                        oItemPar.Children.Remove(nModel);
                    }
                }
            }
            // Adds and edits set caption, id and source object; TagType is not set on this path.
            if (flag != 0)
            {
                nModel.Caption = Caption;
                nModel.Id = Id;
                nModel.Tag = aa;

                // Only a move resolves the new path; if that fails, it is logged and oItemPar
                // keeps the old parent.
                if (parsNew != pars && flag == 2)
                {
                    try
                    {
                        oItemPar = GetParModel(parsNew);
                    }
                    catch (Exception ex)
                    {
                        FunctionHelp.Log("Err_GetPar2", ex.Message);
                    }
                }
                if (oItemPar == null)
                {
                    nModel.Parent = null;
                }
                else
                {
                    nModel.Parent = oItemPar;
                }
                // Insertion happens only for adds and moves; a plain rename stays in place and
                // relies on Caption's change notification to refresh.
                if ((flag == 2 && parsNew != pars) || flag == 1)
                {
                    if (parsNew == "")
                    {
                        list.Add(nModel);
                    }
                    else
                    {
                        oItemPar.Children.Add(nModel);
                        oItemPar.IsExpanded = true;
                    }
                }
            }
            else//有删除，就不影响保存过去到顶部
            {
                if (pars == "")
                {
                    list.Remove(nModel);
                }
                else
                {
                    oItemPar.Children.Remove(nModel);
                }
            }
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

            // Children are the items whose parent id equals this node's Id by object.Equals. The
            // whole source list is scanned for every node, so building n items takes about n
            // squared comparisons.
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

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var oT = e.NewValue as LVDisplayItemModel;
            if (oT != null)
            {
                // Passes the selected node's source object and its parent's caption, or an empty
                // string for a top-level node.
                SaveData(oT.Tag, (oT.Parent == null ? "" : oT.Parent.Caption));
            }
        }
    }
}
