namespace LANLETIA.Service
{
    /// <summary>
    /// 对话框服务接口，定义显示对话框的抽象。
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// 显示指定 ViewModel 对应的模态对话框窗口。
        /// </summary>
        /// <typeparam name="TViewModel">ViewModel 的类型参数。</typeparam>
        /// <param name="viewModel">要显示的 ViewModel 实例，用于创建或获取关联的 View。</param>
        /// <param name="title">窗口标题，为空时从 DataTemplate 自动推导。</param>
        /// <returns>对话框返回结果，true 表示确认，false 或 null 表示取消。</returns>
        bool? ShowDialog<TViewModel>(TViewModel viewModel, string title = "");

        /// <summary>
        /// 显示指定 ViewModel 对应的非模态窗口。
        /// 根据内部窗口缓存机制，相同类型的 ViewModel 会始终使用同一个窗口实例，
        /// 保证不会重复创建。
        /// </summary>
        /// <typeparam name="TViewModel">ViewModel 的类型参数。</typeparam>
        /// <param name="viewModel">要显示的 ViewModel 实例，用于创建或获取关联的 View。</param>
        /// <param name="title">窗口标题，为空时从 DataTemplate 自动推导。</param>
        void ShowWindow<TViewModel>(TViewModel viewModel, string title = "");

        /// <summary>
        /// 关闭指定 ViewModel 关联的对话框窗口。
        /// </summary>
        /// <typeparam name="TViewModel">ViewModel 的类型参数。</typeparam>
        /// <param name="viewModel">要关闭的窗口对应的 ViewModel。</param>
        void CloseDialog<TViewModel>(TViewModel viewModel);
    }
}
