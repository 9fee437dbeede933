/*
 * Two enums number mail receiving and sending steps, each counting up by one from Validate = 1.
 */
namespace EVLAVAN.HR.Email
  {
      //
      //   类名: ReceiveStep
      //   用途: 接收邮件的步骤
      //
      public enum ReceiveStep
      {
          Validate = 1,   // 0x00000001
          Capa,
          Connect,
          Login,
          Stat,
          CompareHeader,
          Receiving,
          Finished,
          /// <summary>
          /// Being zero, Default is what an unassigned ReceiveStep holds.
          /// </summary>
          Default = 0,
      }
}
namespace EVLAVAN.HR.Email.SMTP
{
     //
    //   类名: SendStep
    //   用途: 发送邮件的步骤
    //
    public enum SendStep
    {
        Validate = 1,

        Connect,

        Ehlo,

        StartTLS,

        Auth,

        Send,

        Finished,

        /// <summary>
        /// Also zero here, while Finished is 7 rather than ReceiveStep's 8.
        /// </summary>
        Default = 0,
    }
    }
