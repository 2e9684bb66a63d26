/*
 * Models a recharge request: RechargeAction wraps a RechargeData with a Url, a ChargingType and a
 * RechargeCharging that holds the card type, number, password and amount. Every value, Money
 * included, is a string, so no amount is parsed or range-checked here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
namespace Galdalio.elleRia.BookView
{
    public class RechargeAction
    {
        private string _action;

        public string Action
        {
            get { return _action; }
            set { _action = value; }
        }
        public RechargeData Data;
    }
    /// <summary>
    /// Charging is null until set, so readers must check it before reading the card fields.
    /// </summary>
    public class RechargeData
    {
        private string _url;

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
        private string _chargingType;

        public string ChargingType
        {
            get { return _chargingType; }
            set { _chargingType = value; }
        }
        private RechargeCharging _charging;

        public RechargeCharging Charging
        {
            get { return _charging; }
            set { _charging = value; }
        }
    }
    public class RechargeCharging
    {
        private string _cardType;

        public string CardType
        {
            get { return _cardType; }
            set { _cardType = value; }
        }
        private string _cardNo;

        public string CardNo
        {
            get { return _cardNo; }
            set { _cardNo = value; }
        }
        private string _cardPwd;

        public string CardPwd
        {
            get { return _cardPwd; }
            set { _cardPwd = value; }
        }
        private string _money;

        /// <summary>
        /// Money is text; any arithmetic or comparison on it needs parsing first.
        /// </summary>
        public string Money
        {
            get { return _money; }
            set { _money = value; }
        }
    }
}
