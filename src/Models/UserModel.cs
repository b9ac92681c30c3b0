/*
 * Bindable user record with first name, last name and age. It also has a computed FullName that
 * joins the two names with one space. FullName has no backing field, so each name setter raises
 * its notification by hand after updating its own field.
 */
using LANLETIA.ViewModels;

namespace LANLETIA.Models
{
    /// <summary>
    /// 用户基本信息数据模型
    /// </summary>
    public class UserModel : ViewModelBase
    {
        private string _firstName;
        private string _lastName;
        private int _age;

        /// <summary>
        /// 名字
        /// </summary>
        public string FirstName
        {
            get => _firstName;
            set
            {
                SetProperty(ref _firstName, value);
                // This runs even when SetProperty keeps the old value, because its result is not
                // checked.
                OnPropertyChanged(nameof(FullName));
            }
        }

        /// <summary>
        /// 姓氏
        /// </summary>
        public string LastName
        {
            get => _lastName;
            set
            {
                SetProperty(ref _lastName, value);
                OnPropertyChanged(nameof(FullName));
            }
        }
        
        /// <summary>
        /// 年龄
        /// </summary>
        public int Age
        {
            get => _age;
            set => SetProperty(ref _age, value);
        }

        /// <summary>
        /// 姓名组合
        /// </summary>
        public string FullName => $"{FirstName} {LastName}";
    }
}
