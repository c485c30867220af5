// Stand-in for GalaSoft.MvvmLight.ViewModelBase (MvvmLightLibs is not served here): only the members this project calls.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace GalaSoft.MvvmLight
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }
}
