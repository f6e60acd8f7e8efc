namespace PelroLor.Utils
{
    /// <summary>
    /// ExtraData is untyped, so implementers must cast it and handle null.
    /// </summary>
    public interface IBasePage
    {
        /// <summary>
        /// 通常用来接受客户端
        /// 传进来的一些value
        /// </summary>
        void SetExtraData(object ExtraData);
    }
}
