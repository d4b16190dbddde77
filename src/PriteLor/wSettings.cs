/*
 * Dialog that lists five payment methods as check boxes, each ticked from its current state read
 * once from the database. Parallel arrays indexed alike hold each method's name, state check,
 * enable action and disable action, so a new method must be added to all of them at the same
 * position. Confirming runs enable or disable only for boxes whose state changed. A second button
 * calls LQBUtility.CloseLQB and shows the message it returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DYH.Data.Source;
using PriteLor.ConfigUtility;
using PriteLor.ConfigureUtility;

namespace PriteLor
{
    /// <summary>
    /// 支付方式设置：勾选开启，取消勾选关闭
    /// </summary>
    internal class wSettings : Form
    {
        private readonly string[] payNames = { "支付宝", "微信", "翼支付", "泰格支付", "云闪付" };
        private readonly Func<IDataSource, bool>[] isEnables = { AliPayUtility.IsEnable, WechatUtility.IsEnable, BestPayUtility.IsEnable, TigerPayUtility.IsEnable, UnionPayUtility.IsEnable };
        private readonly Action[] applies = { AliPayUtility.Apply, () => WechatUtility.Apply(Configure.ServerIp, Configure.ServerPort), BestPayUtility.Apply, () => TigerPayUtility.Apply(), UnionPayUtility.Apply };
        private readonly Action[] closes = { AliPayUtility.Close, () => WechatUtility.Close(), BestPayUtility.Close, TigerPayUtility.Close, UnionPayUtility.Close };
        private readonly CheckBox[] checkBoxes;
        /// <summary>
        /// Snapshot of each state at construction, compared with the boxes on confirm.
        /// </summary>
        private readonly bool[] enabled;

        public wSettings()
        {
            Text = "支付方式设置";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // Height grows 28 pixels per method to match the check box spacing; five methods give
            // 200.
            ClientSize = new Size(260, 60 + payNames.Length * 28);
            checkBoxes = new CheckBox[payNames.Length];
            enabled = new bool[payNames.Length];
            // One connection serves all state checks and is disposed before the buttons are built.
            using (MSsqlSource conn = Global.conn)
            {
                for (int i = 0; i < payNames.Length; i++)
                {
                    enabled[i] = isEnables[i](conn);
                    checkBoxes[i] = new CheckBox { Text = payNames[i], Checked = enabled[i], Location = new Point(20, 12 + i * 28), AutoSize = true };
                    Controls.Add(checkBoxes[i]);
                }
            }
            Button btnOk = new Button { Text = "确定", Location = new Point(20, 20 + payNames.Length * 28), Size = new Size(90, 26) };
            btnOk.Click += btnOk_Click;
            Button btnCloseLQB = new Button { Text = "关闭零钱包", Location = new Point(140, 20 + payNames.Length * 28), Size = new Size(100, 26) };
            btnCloseLQB.Click += btnCloseLQB_Click;
            Controls.Add(btnOk);
            Controls.Add(btnCloseLQB);
            AcceptButton = btnOk;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < payNames.Length; i++)
            {
                // Unchanged boxes call nothing, so confirming without edits has no effect.
                if (checkBoxes[i].Checked && !enabled[i])
                {
                    applies[i]();
                }
                else if (!checkBoxes[i].Checked && enabled[i])
                {
                    closes[i]();
                }
            }
            // Reached only if every action returns normally; an exception leaves the dialog open
            // and later methods untouched.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCloseLQB_Click(object sender, EventArgs e)
        {
            string message = "";
            // CloseLQB fills the empty message through ref, and it is shown whatever its content.
            new LQBUtility().CloseLQB(ref message);
            MessageBox.Show(message);
        }
    }
}
