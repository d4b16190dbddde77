-- 替身: 泰格后台 SQL Server 数据库 (在 PostgreSQL 上)。
-- 给出中间件用到的 T-SQL 函数 getdate()、len() 与文本的 +，中间件提到的表，
-- 以及三个存储过程 (以函数实现)。不带数据: 运行与测试自行插入。
DROP SCHEMA IF EXISTS public CASCADE;
CREATE SCHEMA public;

CREATE FUNCTION getdate() RETURNS timestamp LANGUAGE sql AS $$ SELECT localtimestamp(3) $$;
CREATE FUNCTION len(text) RETURNS int LANGUAGE sql AS $$ SELECT length(rtrim($1)) $$;
CREATE OPERATOR + (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);

-- 系统参数
CREATE TABLE sys_option (
    system_id    varchar(50) NOT NULL,
    system_name  varchar(100),
    system_value varchar(500),
    is_changed   varchar(10)
);

-- 付款方式
CREATE TABLE ba_payment_info (
    pay_way      varchar(4) NOT NULL,
    pay_name     varchar(40),
    pay_flag     int,
    display_flag int,
    oper_id      varchar(20),
    oper_date    timestamp,
    pay_memo     varchar(100),
    other1       varchar(100),
    other2       varchar(100)
);

-- 门店系统参数
CREATE TABLE sys_t_system (
    sys_var_id    varchar(50) NOT NULL,
    sys_var_value varchar(500)
);

-- 下发到门店的命令
CREATE TABLE cm_t_cmdata (
    com_data    varchar(4000),
    update_date timestamp,
    branch_no   varchar(500)
);

-- 门店开通的中间件功能
CREATE TABLE middleware_branch_setting (
    branch_no varchar(20) NOT NULL,
    type      int,
    flag      char(1)
);

-- 选券时的销售明细
CREATE TABLE temp_sale_detail_ticket (
    sheet_no     varchar(40),
    item_no      varchar(40),
    source_price numeric(16, 4),
    sale_price   numeric(16, 4),
    sale_qty     numeric(16, 4),
    spec_type    varchar(10)
);

-- 电子券: 销售金额达到 need_amt 即可用, 抵扣 discount_amt
CREATE TABLE ticket_info (
    ticket_no     varchar(40) PRIMARY KEY,
    ticket_name   varchar(100),
    start_date    timestamp,
    expire_date   timestamp,
    discount_flag varchar(10),
    need_amt      numeric(16, 2),
    discount_amt  numeric(16, 2)
);

-- 零钱包卡
CREATE TABLE lqb_card (
    card_id   varchar(40) PRIMARY KEY,
    curr_amt  numeric(16, 2) NOT NULL DEFAULT 0,
    lj_amt    numeric(16, 2) NOT NULL DEFAULT 0,
    cr_amt    numeric(16, 2) NOT NULL DEFAULT 0,
    jl_amt    numeric(16, 2) NOT NULL DEFAULT 0,
    lqb_pass  varchar(20) NOT NULL DEFAULT '',
    vip_name  varchar(40) NOT NULL DEFAULT '',
    mobile_no varchar(20) NOT NULL DEFAULT ''
);

-- 零钱包流水
CREATE TABLE lqb_flow (
    trans_no  varchar(40) PRIMARY KEY,
    card_id   varchar(40) NOT NULL,
    branch_no varchar(20),
    inout_amt numeric(16, 2) NOT NULL,
    remark    varchar(200),
    oper_date timestamp NOT NULL DEFAULT getdate()
);

-- 卡信息: 卡号、余额、累计消费、累计充值、累计奖励、密码、姓名、手机号
CREATE FUNCTION pr_lqb_get_info(card_id varchar)
RETURNS TABLE (id varchar, curr_amt numeric, lj_amt numeric, cr_amt numeric, jl_amt numeric, lqb_pass varchar, vip_name varchar, mobile_no varchar)
LANGUAGE sql AS $$
    SELECT c.card_id, c.curr_amt, c.lj_amt, c.cr_amt, c.jl_amt, c.lqb_pass, c.vip_name, c.mobile_no
    FROM lqb_card c WHERE c.card_id = pr_lqb_get_info.card_id
$$;

-- 零钱包充值(inout_amt > 0)或付款(inout_amt < 0, 需密码); state 0 为成功
CREATE FUNCTION pr_lqb_inout_flow(branch_no varchar, card_id varchar, trans_no varchar, inout_amt numeric, lqb_pass varchar, remark varchar,
                                  OUT returns varchar, OUT state int)
LANGUAGE plpgsql AS $$
DECLARE
    card lqb_card;
BEGIN
    state := 1;
    SELECT * INTO card FROM lqb_card c WHERE c.card_id = pr_lqb_inout_flow.card_id;
    IF NOT FOUND THEN
        returns := '卡号不存在'; RETURN;
    END IF;
    IF EXISTS (SELECT 1 FROM lqb_flow f WHERE f.trans_no = pr_lqb_inout_flow.trans_no) THEN
        returns := '流水号重复'; RETURN;
    END IF;
    IF inout_amt = 0 THEN
        returns := '金额不能为0'; RETURN;
    END IF;
    IF inout_amt < 0 AND card.lqb_pass <> coalesce(pr_lqb_inout_flow.lqb_pass, '') THEN
        returns := '密码错误'; RETURN;
    END IF;
    IF card.curr_amt + inout_amt < 0 THEN
        returns := '余额不足'; RETURN;
    END IF;
    UPDATE lqb_card c SET curr_amt = c.curr_amt + inout_amt,
        cr_amt = c.cr_amt + greatest(inout_amt, 0),
        lj_amt = c.lj_amt + greatest(-inout_amt, 0)
    WHERE c.card_id = pr_lqb_inout_flow.card_id;
    INSERT INTO lqb_flow (trans_no, card_id, branch_no, inout_amt, remark)
    VALUES (pr_lqb_inout_flow.trans_no, pr_lqb_inout_flow.card_id, pr_lqb_inout_flow.branch_no, inout_amt, pr_lqb_inout_flow.remark);
    state := 0;
    returns := CASE WHEN inout_amt > 0 THEN '充值成功' ELSE '付款成功' END || ',余额:' || (card.curr_amt + inout_amt);
END
$$;

-- 销售明细可用的电子券: 有效期内、销售金额达到门槛; ticket_no 为空时列出全部
CREATE TYPE ticket_choice AS (ticket_name varchar, ticket_no varchar, start_date timestamp, expire_date timestamp,
                              discount_flag varchar, discount_amt numeric, real_amt numeric);
CREATE FUNCTION pr_choose_ticket(sale_sheet_no varchar, ticket_no varchar)
RETURNS SETOF ticket_choice
LANGUAGE sql AS $$
    WITH sale AS (
        SELECT coalesce(sum(d.sale_price * d.sale_qty), 0) AS amt FROM temp_sale_detail_ticket d WHERE d.sheet_no = sale_sheet_no
    )
    SELECT t.ticket_name, t.ticket_no, t.start_date, t.expire_date, t.discount_flag, t.discount_amt, least(t.discount_amt, sale.amt)
    FROM ticket_info t, sale
    WHERE (coalesce(pr_choose_ticket.ticket_no, '') = '' OR t.ticket_no = pr_choose_ticket.ticket_no)
      AND getdate() BETWEEN t.start_date AND t.expire_date
      AND sale.amt >= t.need_amt
    ORDER BY t.ticket_no
$$;
