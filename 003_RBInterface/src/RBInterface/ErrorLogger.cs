using System;
using System.Windows.Forms;

namespace RBInterface
{
    public static class ErrorLogger
    {
        public static void Log(Exception ex)
        {
        }
        /// <summary>
        /// Visualizza un messaggio all'untente unitamente ad eventuale
        /// informazione su errori di default con codifica alfanumerica.
        /// </summary>
        /// <param name="csMsg">
        /// Messaggio.
        /// </param>
        /// <param name="eStatus">
        /// Codice identificativo dell'errore.
        /// </param>
        public static void Log(string csMsg, RBStatus eStatus)
        {
            // The status is shown by its enum name on a separate line below the message.
            MessageBox.Show($"{csMsg}\nERROR CODE: {eStatus}", "RealBIM", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Visualizza un messaggio all'utente su una window.
        /// </summary>
        /// <param name="csMsg">
        /// Testo del messaggio
        /// </param>
        public static void Info(string csMsg)
        {
            // A null message is shown as an empty box rather than being passed on as null.
            MessageBox.Show(csMsg??"", "RealBIM", MessageBoxButtons.OK, MessageBoxIcon.Asterisk); 
        }

    }
}
