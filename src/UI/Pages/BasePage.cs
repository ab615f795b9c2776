using System.Windows.Forms;

using AlteRen.Model;


namespace AlteRen.UI.Pages
{
    /// <summary>
    /// Базовая страница инсталлятора.
    /// Примечание: невозможно сделать абстрактный класс, т.к. делается наследование от дизайнерского класса.
    /// </summary>
    public class BasePage : UserControl
    {
        /// <summary>
        /// Получить тип страницы.
        /// </summary>
        public virtual PageType PageType { get { throw new System.NotImplementedException(); } }

        /// <summary>
        /// Объект главного окна.
        /// </summary>
        public MainForm MainForm { get; set; }

        /// <summary>
        /// Модель.
        /// </summary>
        public IModel Model { get; set; }

        /// <summary>
        /// Вызывается, когда страница отображается пользователю.
        /// </summary>
        public virtual void OnEnter()
        {
        }

        /// <summary>
        /// Вызывается при нажатии кнопки Prev.
        /// </summary>
        public virtual void OnPrevious()
        {
        }

        /// <summary>
        /// Вызывается при нажатии кнопки Next.
        /// </summary>
        public virtual void OnNext()
        {
        }

        /// <summary>
        /// Вызывается для инициализации страницы.
        /// </summary>
        public virtual void Init()
        {
        }

        /// <summary>
        /// Вызывается для остановки запущенных действий на странице.
        /// </summary>
        public virtual void StopPageActions()
        {
        }

        /// <summary>
        /// Активна ли кнопка Cancel.
        /// </summary>
        public virtual bool CancelButtonActive { get { return true; } }

        /// <summary>
        /// Активна ли кнопка Prev.
        /// </summary>
        public virtual bool PrevButtonActive { get { return true; } }

        /// <summary>
        /// Активна ли кнопка Next.
        /// </summary>
        public virtual bool NextButtonActive { get { return true; } }
    }
}
