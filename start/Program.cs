// 替身: 服务管理器 (加载 IPayService 插件的宿主程序)。
// 无参数: Start，回车(或输入结束)后 Stop；apply: 生成环境；revoke: 撤销环境。
using System;
using IKsPayBasic;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        IPayService service = new PriteLor.BeldeVo();
        // No argument, or any first argument other than apply or revoke, runs the service
        // interactively.
        string action = args.Length > 0 ? args[0] : "";
        bool ok = true;
        if (action == "apply")
        {
            ok = service.Apply();
        }
        else if (action == "revoke")
        {
            ok = service.Revoke();
        }
        else
        {
            service.Start();
            // isRun is printed right after Start to show whether it took effect.
            Console.WriteLine(service.ServiceName + " isRun: " + service.isRun);
            Console.ReadLine();
            ok = service.Stop();
        }
        Console.WriteLine("isRun: " + service.isRun + " msg: " + service.msg);
        // The exit code is 0 on success, or 1 when the chosen Apply, Revoke or Stop returned
        // false.
        return ok ? 0 : 1;
    }
}
