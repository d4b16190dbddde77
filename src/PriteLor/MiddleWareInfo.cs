/*
 * Data-contract types for WCF replies. W82CancelResult carries a flag and a text, each with a
 * non-empty default. W82ItemInfo is a flat item record whose public fields are all data members,
 * so every field goes over the wire. Neither type has logic or validation, and callers fill the
 * fields directly.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using System;

namespace PriteLor
{
    [DataContract]
    public class W82CancelResult
    {
        /// <summary>
        /// Starts as true, so a new result reports true unless a caller sets it to false.
        /// </summary>
        private bool boolValue = true;
        [DataMember]
        public bool BoolValue { get => boolValue; set => boolValue = value; }
        
        /// <summary>
        /// A result that never sets StringValue sends "Hello " with its trailing space.
        /// </summary>
        private string stringValue = "Hello ";
        [DataMember]
        public string StringValue { get => stringValue; set => stringValue = value; }
    }

    /// <summary>
    /// With DataContract, the WCF serializer sends only DataMember fields, and Serializable also
    /// allows serializers that work on all fields.
    /// </summary>
    [Serializable]
    [DataContract]
    public class W82ItemInfo
    {
        
        [DataMember]
        public string item_no;
        [DataMember]
        public string item_subno;
        [DataMember]
        public string item_name;
        [DataMember]
        public string item_subname;
        [DataMember]
        public string pym;
        [DataMember]
        public string class_no;
        [DataMember]
        public string brand_no;
        [DataMember]
        public string unit_no;
        [DataMember]
        public string item_size;
        [DataMember]
        public string product_area;
        [DataMember]
        public string counter_no;
        [DataMember]
        public string sup_no;
        [DataMember]
        public decimal in_price;
        [DataMember]
        public decimal base_price;
        [DataMember]
        public decimal sale_price;
        [DataMember]
        public decimal vip_price;
        [DataMember]
        public bool sub_price_flag;
        [DataMember]
        public string in_stock_unit;
        [DataMember]
        public decimal in_stock_factor;
        [DataMember]
        public string in_stock_size;
        [DataMember]
        public decimal buy_tax;
        [DataMember]
        public decimal sale_tax;
        [DataMember]
        public decimal buy_cycle;
        [DataMember]
        public decimal arrive_cycle;
        [DataMember]
        public int shelf_day;
        [DataMember]
        public decimal waste_rate;
        [DataMember]
        public bool branch_buy;
        [DataMember]
        public bool stop_buy;
        [DataMember]
        public bool display_flag;
        [DataMember]
        public string sale_type;
        [DataMember]
        public string weight_flag;
        [DataMember]
        public bool stock_flag;
        [DataMember]
        public bool changepx_flag;
        [DataMember]
        public string grade;
        [DataMember]
        public bool bind_flag;
        [DataMember]
        public string item_son_no;
        [DataMember]
        public decimal item_son_qty;
        [DataMember]
        public string oper_id;
        /// <summary>
        /// An unset DateTime is DateTime.MinValue and is serialized with that value.
        /// </summary>
        [DataMember]
        public DateTime oper_date;
        /// <summary>
        /// num1 to num5, flag1, flag2, other1 and other2 are serialized like every other field,
        /// with no meaning added here.
        /// </summary>
        [DataMember]
        public decimal num1;
        [DataMember]
        public decimal num2;
        [DataMember]
        public decimal num3;
        [DataMember]
        public decimal num4;
        [DataMember]
        public decimal num5;
        [DataMember]
        public bool flag1;
        [DataMember]
        public bool flag2;
        [DataMember]
        public string other1;
        [DataMember]
        public string other2;
        [DataMember]
        public string depart_no;
        [DataMember]
        public decimal po_min_qty;
        [DataMember]
        public string create_id;
        /// <summary>
        /// Like oper_date, this is DateTime.MinValue unless set.
        /// </summary>
        [DataMember]
        public DateTime create_date;
    }
}
