/*
 * A Prism view model that starts with three fixed key/label entries in Items. MyText starts as
 * "1,2", which names the keys of the first two entries.
 */
using Prism.Mvvm;
using System.Collections.Generic;

namespace PelroLor.ViewModels
{
    class tempViewModel : BindableBase
    {
        Dictionary<string, string> items;
        public Dictionary<string, string> Items { get => items; set => SetProperty(ref items, value); }

        string myText;
        public string MyText { get => myText; set => SetProperty(ref myText, value); }

        public tempViewModel()
        {
            Items = new Dictionary<string, string>();
            MyText = "1,2";
            Items.Add("1", "测试1");
            Items.Add("2", "测试2");
            Items.Add("3", "测试3");
        }
    }
}
