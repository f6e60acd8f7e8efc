using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace PelroLor.Utils
{
    /// <summary>
    /// FunctionHelp 与 ControlsSearchHelper 方法的扩展写法
    /// </summary>
    public static class FunctionExtensions
    {
        public static ArrayList f_split(this string findStr, string replaceStr = ",") => FunctionHelp.f_split(findStr, replaceStr);

        public static ArrayList splitA(this string compStr) => FunctionHelp.splitA(compStr);

        public static int ComputeNum(this string val, string exclude = "") => FunctionHelp.ComputeNum(val, exclude);

        public static string getReg(this string a) => FunctionHelp.getReg(a);

        public static bool CheckServerFile(this string url) => FunctionHelp.CheckServerFile(url);

        public static string ArrToStr(this ArrayList list, string sep = ",") => FunctionHelp.ArrToStr(list, sep);

        public static object cloneObjectFn<T>(this T obj) => FunctionHelp.cloneObjectFn<T>(obj);

        public static DependencyObject GetParentFromVisualTree<T>(this object source) => FunctionHelp.GetParentFromVisualTree<T>(source);

        public static DependencyObject GetParentFromMenu(this object sender) => FunctionHelp.GetParentFromMenu(sender);

        public static System.Drawing.Rectangle GetWindowRectangle(this Window win) => FunctionHelp.GetWindowRectangle(win);

        public static T GetControlObject<T>(this object obj, string controlName) => FunctionHelp.GetControlObject<T>(obj, controlName);

        public static T GetParentObject<T>(this DependencyObject obj, string name = "") where T : FrameworkElement => ControlsSearchHelper.GetParentObject<T>(obj, name);

        public static T GetChildObject<T>(this DependencyObject obj, string name = "") where T : FrameworkElement => ControlsSearchHelper.GetChildObject<T>(obj, name);

        public static List<T> GetChildObjects<T>(this DependencyObject obj, string name = "") where T : FrameworkElement => ControlsSearchHelper.GetChildObjects<T>(obj, name);
    }
}
