/*
 * Disables a Windows Forms control as soon as a blocker is built and enables it again when an
 * asynchronous operation completes. The constructor takes the control and queues the disabling.
 * The static activate_button(IAsyncResult) has the shape of an AsyncCallback and expects the
 * blocker itself as the operation's state object. Both changes go through BeginInvoke, so Enabled
 * is always set on the control's UI thread.
 */
using System;
using System.Windows.Forms;

namespace bravevex
{
    /// <summary> класс блокировки кнопки до завершения асинхронного процесса, делегата ... </summary> 
       
    public class button_blocker 
    {
        
        #region поля 
        // кнопка, чью работоспособность будем контролировать
        Control button;

        /// <summary> протокол приложения </summary>
        protected log log;
        #endregion

        #region инициализация/освобождение памяти

        /// <summary> создание объекта - блокировщика кнопки </summary> 
        public button_blocker(Control button_new_obj )
        {
            log = new log();
            // Errors get the message-box mode added to whatever modes the log already has.
            log.errors_mode |= log.message_modes.MM_MESSAGE_BOX;
            button = button_new_obj;
            activate_button(false);  
            this.log.set_time_id(GetType().FullName);
            log.message("Created", log.message_types.MT_INFO);
        }

        #endregion
        #region обработчики событий

        /// <summary> функция разблокировки кнопки </summary>
        public static void activate_button( IAsyncResult ar )
        {
            // The async state must be the blocker passed when the call was started; any other
            // object fails the cast.
            button_blocker blocker = (button_blocker) ar.AsyncState;
            blocker.activate_button(true);            
        }
        #endregion
        #region функции работы с формами

        private void activate_button(bool bool_enable)
        {
            try
            {
                if(bool_enable)
                {
                    // BeginInvoke queues the change without waiting for it, and it throws if the
                    // control has no window handle yet; the catch below logs that case.
                    button.BeginInvoke(new MethodInvoker(enable_button));
                }
                else
                {
                    button.BeginInvoke(new MethodInvoker(disable_button));                    
                }
            }
            catch(Exception exp)
            {               
                log.message(exp);
            }
        
        }
        /// <summary> функция разблокировки кнопки </summary>
        private void enable_button()
        {
            button.Enabled = true;                
        }

        /// <summary> функция блокировки кнопки </summary>
        private void disable_button()
        {
            button.Enabled = false;                
        }
        #endregion
    }
  
}
