using System.Data.Common;
using System.Runtime.InteropServices;

namespace ObviRex.Data
{
    /// <summary>
    /// Commit or Rollback ends the wrapper; any later call throws.
    /// </summary>
    public class TransactionWarpper : System.IDisposable
    {
        public DbTransaction Transaction => tran;
        private DbTransaction tran = null;
        private System.Action whendispose = null;
        bool hascommited = false;
        bool hasrollbacked = false;
        bool hasDisposed = false;
        /// <summary>
        /// The callback may be null; the transaction may not.
        /// </summary>
        internal TransactionWarpper(DbTransaction p_tran, System.Action p_whendispose)
        {
            if (p_tran == null)
            {
                throw new System.ArgumentNullException("TransactionWarpper禁止传入null.");
            }
            this.tran = p_tran;
            this.whendispose = p_whendispose;
        }

        /// <summary>
        /// After a successful commit the wrapper disposes itself, so a second Commit or a Rollback
        /// throws.
        /// </summary>
        public void Commit()
        {           
            if (hasDisposed)
            {
                throw new System.Exception("已经释放的事务禁止再使用。");
            }
            System.Console.WriteLine("提交事务.");        
            tran.Commit();
            hascommited = true;
            this.Dispose();
        }

        public void Rollback()
        {        
            if (hasDisposed)
            {
                throw new System.Exception("已经释放的事务禁止再使用。");
            }
            System.Console.WriteLine("回滚事务.");
            tran.Rollback();
            hasrollbacked = true;
            this.Dispose();
        }

        /// <summary>
        /// The finalizer only releases the transaction; it neither runs the callback nor throws.
        /// </summary>
        ~TransactionWarpper()
        {
            if (tran != null)
            {
                tran.Dispose();
                tran = null;
            }
        }

        /// <summary>
        /// The callback and the release run before the check, so both happen even when Dispose
        /// throws for a transaction that was never committed or rolled back. While an exception
        /// is already leaving the using block, Dispose does not throw over it.
        /// </summary>
        public void Dispose()
        {
            if (hasDisposed)
                return;
            hasDisposed = true;
            whendispose?.Invoke();
            if (tran != null)
            {
                tran.Dispose();
                tran = null;
            }
            if (!hascommited && !hasrollbacked && Marshal.GetExceptionPointers() == System.IntPtr.Zero)
            {
                throw new System.Exception("事务在释放前尚未提交或回滚。");
            }
        }
    }
}
