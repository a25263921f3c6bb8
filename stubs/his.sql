-- Stand-in for the HIS database (Oracle), which can't be had here: the objects that src/ calls,
-- as PostgreSQL objects. Procedures take the parameter names that the code passes, lower-case;
-- Oracle's OUT parameters are INOUT.

-- Oracle's one-row table and session function.
CREATE VIEW dual AS SELECT 'X'::varchar AS dummy;
CREATE FUNCTION userenv(parameter varchar) RETURNS integer LANGUAGE sql AS $$ SELECT pg_backend_pid() $$;

-- The interface log: every request and reply of OrderProcess.
CREATE SEQUENCE SQ_BLJK_LOG000_ID0000;
CREATE TABLE BLJK_LOG000 (
    ID0000 numeric PRIMARY KEY,
    TRANNO varchar(20),
    LOG000 varchar(4000),
    CZRQ00 varchar(8),
    CZSJ00 varchar(8)
);

-- Orders: OrderRequest writes each order of a batch into the interface table; Flag tj then submits
-- the batch to the ward orders, where SF_BLJK_PSJGQR writes skin test results.
CREATE SEQUENCE SQ_BLJK_YZJKB0_LSH000;
CREATE TABLE BLJK_YZJKB0 (
    LSH000 numeric,
    Flag varchar(10),
    UserId varchar(20),
    OrderSn varchar(30),
    ParentOrderSn varchar(30),
    Ipid varchar(20),
    Pid varchar(20),
    LongFlag varchar(10),
    OrderType varchar(10),
    OrderClass varchar(10),
    OrderCode varchar(30),
    OrderContent varchar(500),
    FrequencyCode varchar(20),
    Dose varchar(20),
    DoseUnitCode varchar(20),
    StartTime varchar(20),
    SkinTest varchar(10)
);
CREATE TABLE ZY_BQYZ00 (
    ZYID00 varchar(20),
    YZID00 varchar(30),
    FYZID0 varchar(30),
    LSH000 numeric,
    CQLS00 varchar(10),
    YZLX00 varchar(10),
    YZFL00 varchar(10),
    YPBM00 varchar(30),
    YZMC00 varchar(500),
    PCDM00 varchar(20),
    JL0000 varchar(20),
    JLDW00 varchar(20),
    KSSJ00 varchar(20),
    SFPS00 varchar(10),
    PSJG00 varchar(20),
    PSYGH0 varchar(20),
    PSYGXM varchar(50),
    PSRQ00 varchar(20),
    PRIMARY KEY (ZYID00, YZID00)
);

CREATE PROCEDURE SP_BLJK_YZCL00(
    p_flag varchar, p_userid varchar, p_username varchar, p_ordersn varchar, p_parentordersn varchar,
    p_ipid varchar, p_pid varchar, p_creator varchar, p_createtime varchar, p_modifier varchar,
    p_modifytime varchar, p_longflag varchar, p_ordertype varchar, p_orderclass varchar,
    p_ordercode varchar, p_ordercontent varchar, p_doctormemo varchar, p_frequencycode varchar,
    p_frequencyname varchar, p_routecycode varchar, p_routecyname varchar,
    p_prescriptioncount varchar, p_duration varchar, p_durationunit varchar, p_starttime varchar,
    p_intendingstoptime varchar, p_stoptime varchar, p_submittime varchar, p_submitid varchar,
    p_submitname varchar, p_stopid varchar, p_stopname varchar, p_affirmtime varchar,
    p_affirmid varchar, p_affirmname varchar, p_firstexecutetime varchar, p_firstexecuteid varchar,
    p_firstexecutename varchar, p_affirmstoptime varchar, p_affirmstopid varchar,
    p_affirmstopname varchar, p_issuborder varchar, p_isemergency varchar, p_createdeptid varchar,
    p_infantname varchar, p_narcoticdrugclasscode varchar, p_antibioticclasscode varchar,
    p_selfdrug varchar, p_drugspec varchar, p_decoctioncode varchar, p_decoctionname varchar,
    p_routecode varchar, p_routename varchar, p_dose varchar, p_doseunitcode varchar,
    p_isselfflag varchar, p_skintest varchar, p_skintestresult varchar, p_skintestopid varchar,
    p_skintestopname varchar, p_skintesttime varchar, p_dosageformcode varchar, p_drugtype varchar,
    p_bz0000 varchar, p_drugqty varchar, p_samplecode varchar, p_isurgent varchar,
    p_performeddeptcode varchar, p_examcode varchar, p_examordercode varchar,
    p_examitemcode varchar, p_lsh000 numeric, p_psid00 varchar, p_psmc00 varchar,
    p_acqdeptcode varchar, p_typeproperty varchar, p_firstnum varchar, p_drugdeptcode varchar,
    p_decoctionnum varchar, p_chiefcomplaint varchar, p_historysummary varchar, p_iscpp varchar)
LANGUAGE sql AS $$
    INSERT INTO BLJK_YZJKB0 VALUES (p_lsh000, p_flag, p_userid, p_ordersn, p_parentordersn, p_ipid,
        p_pid, p_longflag, p_ordertype, p_orderclass, p_ordercode, p_ordercontent, p_frequencycode,
        p_dose, p_doseunitcode, p_starttime, p_skintest)
$$;

CREATE PROCEDURE SP_BLJK_BQYZINSERT(p_lsh000 numeric) LANGUAGE sql AS $$
    DELETE FROM ZY_BQYZ00 z USING BLJK_YZJKB0 j
        WHERE j.LSH000 = p_lsh000 AND z.ZYID00 = j.Ipid AND z.YZID00 = j.OrderSn;
    INSERT INTO ZY_BQYZ00 (ZYID00, YZID00, FYZID0, LSH000, CQLS00, YZLX00, YZFL00, YPBM00, YZMC00,
            PCDM00, JL0000, JLDW00, KSSJ00, SFPS00)
        SELECT Ipid, OrderSn, ParentOrderSn, LSH000, LongFlag, OrderType, OrderClass, OrderCode,
            OrderContent, FrequencyCode, Dose, DoseUnitCode, StartTime, SkinTest
        FROM BLJK_YZJKB0 WHERE LSH000 = p_lsh000;
$$;

CREATE PROCEDURE SF_BLJK_PSJGQR(ad_zyid00 varchar, as_yzid00 varchar, as_ypbm00 varchar,
    as_psjg00 varchar, as_psygh0 varchar, as_psygxm varchar, as_psrq00 varchar)
LANGUAGE plpgsql AS $$
BEGIN
    UPDATE ZY_BQYZ00 SET PSJG00 = as_psjg00, PSYGH0 = as_psygh0, PSYGXM = as_psygxm, PSRQ00 = as_psrq00
        WHERE ZYID00 = ad_zyid00 AND YZID00 = as_yzid00;
    IF NOT FOUND THEN
        RAISE EXCEPTION '住院病人%没有医嘱%', ad_zyid00, as_yzid00;
    END IF;
END
$$;

-- Drugs, pharmacies, stock and patient accounts.
CREATE TABLE BM_YD0000 (YPBM00 varchar(30) PRIMARY KEY, YPMC00 varchar(100));
CREATE TABLE BM_BMBM00 (BMBH00 numeric PRIMARY KEY, BMMC00 varchar(100), BH0000 varchar(30));
CREATE TABLE VW_YF_YPKCXX (
    YPBM00 varchar(30),
    YPMC00 varchar(100),
    YFBMBH numeric,
    LSJ000 numeric,
    KCSL00 numeric
);
CREATE TABLE BM_BRXXB0 (BRID00 numeric PRIMARY KEY, BRXM00 varchar(50));
CREATE TABLE ZY_BRZHXX (BRID00 numeric PRIMARY KEY, KYJE00 numeric);

-- '0' and a text when the stock over all pharmacies covers the dose; else '1' and a text.
CREATE FUNCTION SF_BLJK_StocKcheck(as_ypbm00 varchar, ad_ypsl00 numeric, ad_zyid00 numeric)
RETURNS varchar LANGUAGE plpgsql AS $$
DECLARE
    name varchar;
    stock numeric;
BEGIN
    SELECT max(YPMC00), sum(KCSL00) INTO name, stock FROM VW_YF_YPKCXX WHERE YPBM00 = as_ypbm00;
    IF stock IS NULL THEN
        RETURN '1药品' || as_ypbm00 || '没有库存记录';
    ELSIF stock < coalesce(ad_ypsl00, 0) THEN
        RETURN '1药品' || name || '库存不足，现有库存' || stock;
    END IF;
    RETURN '0药品' || name || '库存充足';
END
$$;

CREATE PROCEDURE SP_BLJK_StocKcheck(as_ypbm00 varchar, ad_ypsl00 numeric, ad_zyid00 numeric,
    INOUT as_result varchar)
LANGUAGE plpgsql AS $$
BEGIN
    as_result := SF_BLJK_StocKcheck(as_ypbm00, ad_ypsl00, ad_zyid00);
END
$$;

-- A patient's available balance; the first parameter is not used.
CREATE FUNCTION SF_BQ_KYJE00(ad_zyid00 numeric, ad_brid00 numeric) RETURNS numeric
LANGUAGE sql AS $$
    SELECT KYJE00 FROM ZY_BRZHXX WHERE BRID00 = ad_brid00
$$;

-- SERVICEDRUGPRICE: a drug's price and stock in a pharmacy, by its outside code; SERVICEDRUGSELF:
-- a patient's balance. as_result is '0' and the answer, or '1' and what is wrong.
CREATE PROCEDURE SP_BLJK_OthersServiceProc(ad_zyid00 numeric, as_ypbm00 varchar,
    ad_yfbmbh varchar, ad_brid00 numeric, as_dygc00 varchar, as_params varchar,
    INOUT as_result varchar)
LANGUAGE plpgsql AS $$
DECLARE
    drug BM_YD0000;
    store BM_BMBM00;
    stock VW_YF_YPKCXX;
BEGIN
    IF as_dygc00 = 'SERVICEDRUGPRICE' THEN
        SELECT * INTO drug FROM BM_YD0000 WHERE YPBM00 = as_ypbm00;
        IF NOT FOUND THEN
            as_result := '1药品代码:' || coalesce(as_ypbm00, '') || '不存在!';
            RETURN;
        END IF;
        SELECT * INTO store FROM BM_BMBM00 WHERE BH0000 = ad_yfbmbh;
        IF NOT FOUND THEN
            as_result := '1药房代码:' || coalesce(ad_yfbmbh, '') || '不存在!';
            RETURN;
        END IF;
        SELECT * INTO stock FROM VW_YF_YPKCXX WHERE YPBM00 = drug.YPBM00 AND YFBMBH = store.BMBH00;
        IF NOT FOUND THEN
            as_result := '1药品 ' || drug.YPMC00 || ' 在药房 ' || store.BMMC00 || ' 没有隶属！';
            RETURN;
        END IF;
        as_result := '0' || stock.YPMC00 || ' 零售价:' || stock.LSJ000 || ' 库存:' || stock.KCSL00;
    ELSIF as_dygc00 = 'SERVICEDRUGSELF' THEN
        IF NOT EXISTS (SELECT FROM ZY_BRZHXX WHERE BRID00 = ad_brid00) THEN
            as_result := '1病人编号' || ad_brid00 || '没有查到账户！';
            RETURN;
        END IF;
        as_result := '0病人编号' || ad_brid00 || '的账户余额：' || SF_BQ_KYJE00(ad_zyid00, ad_brid00);
    ELSE
        as_result := '1不支持的服务:' || coalesce(as_dygc00, '');
    END IF;
END
$$;

-- Diagnoses of a patient.
CREATE TABLE ZY_BRZD00 (
    ZYID00 numeric,
    BRID00 numeric,
    ZDLB00 varchar(10),
    ICD000 varchar(20),
    ZDMC00 varchar(200),
    ZDRQ00 varchar(8),
    ZDSJ00 varchar(8),
    YZBZ00 varchar(10),
    XKH000 varchar(20),
    ZDLX00 varchar(10),
    FZBM00 varchar(20),
    FZMC00 varchar(200),
    BRZS00 varchar(1000),
    COUNT0 varchar(20),
    ZLXG00 varchar(50)
);
CREATE PROCEDURE SP_BLJK_UpdatePatientDiagnose(ad_zyid00 numeric, ad_brid00 numeric,
    as_zdlb00 varchar, as_icd000 varchar, as_zdmc00 varchar, as_zdrq00 varchar, as_zdsj00 varchar,
    as_yzbz00 varchar, as_xkh000 varchar, as_zdlx00 varchar, as_fzbm00 varchar, as_fzmc00 varchar,
    as_brzs00 varchar, as_count0 varchar, as_zlxg00 varchar)
LANGUAGE sql AS $$
    INSERT INTO ZY_BRZD00 VALUES (ad_zyid00, ad_brid00, as_zdlb00, as_icd000, as_zdmc00, as_zdrq00,
        as_zdsj00, as_yzbz00, as_xkh000, as_zdlx00, as_fzbm00, as_fzmc00, as_brzs00, as_count0,
        as_zlxg00)
$$;

-- Doctor groups, kept under their outside id WBZID0, and the doctors of each.
CREATE TABLE BM_YSZ000 (
    YSZID0 integer GENERATED BY DEFAULT AS IDENTITY PRIMARY KEY,
    WBZID0 varchar(30) UNIQUE,
    YSZMC0 varchar(100),
    KSBH00 varchar(20),
    FLAG00 varchar(10),
    FZRBH0 varchar(20)
);
CREATE TABLE BM_YSZMX0 (
    YSZID0 integer REFERENCES BM_YSZ000,
    YSBH00 varchar(20),
    PRIMARY KEY (YSZID0, YSBH00)
);

CREATE PROCEDURE SP_BLJK_YSZ000_UPDATE(as_flag00 varchar, as_yszmc0 varchar, ad_ksbh00 varchar,
    as_wbzid0 varchar, as_fzrbh0 varchar, INOUT as_code00 varchar, INOUT as_message varchar)
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO BM_YSZ000 (WBZID0, YSZMC0, KSBH00, FLAG00, FZRBH0)
        VALUES (as_wbzid0, as_yszmc0, ad_ksbh00, as_flag00, as_fzrbh0)
        ON CONFLICT (WBZID0) DO UPDATE SET YSZMC0 = EXCLUDED.YSZMC0, KSBH00 = EXCLUDED.KSBH00,
            FLAG00 = EXCLUDED.FLAG00, FZRBH0 = EXCLUDED.FZRBH0
        RETURNING YSZID0 INTO as_message;
    as_code00 := '0';
END
$$;

CREATE PROCEDURE SP_BLJK_YSZMX0_UPDATE(ad_yszid0 integer, ad_ksbh00 varchar, as_wbzid0 varchar,
    as_ysbh00 varchar, INOUT as_code00 varchar, INOUT as_message varchar)
LANGUAGE plpgsql AS $$
BEGIN
    IF NOT EXISTS (SELECT FROM BM_YSZ000 WHERE YSZID0 = ad_yszid0) THEN
        as_code00 := '1';
        as_message := '医生组' || coalesce(ad_yszid0::varchar, '') || '不存在';
        RETURN;
    END IF;
    INSERT INTO BM_YSZMX0 VALUES (ad_yszid0, as_ysbh00) ON CONFLICT DO NOTHING;
    as_code00 := '0';
    as_message := '';
END
$$;

-- The regional platform's bed query: the hospital's own code and name, and the beds and free beds
-- per ward.
CREATE TABLE QYZX_ORGNAME (ORG_CODE varchar(30) PRIMARY KEY, ORG_NAME varchar(100));
CREATE TABLE QYZX_ORGDZ0 (ZXYYID varchar(30));
CREATE TABLE ZY_CWSZ00 (
    BQID00 varchar(20),
    BQMC00 varchar(100),
    CWH000 varchar(20),
    SFZY00 varchar(1) DEFAULT '0' -- '1' while the bed is taken
);
CREATE VIEW VW_QYZX_BQCWQK AS
    SELECT o.ORG_NAME, count(*) OVER () AS COUNT, w.WARD_ID, w.WARD_NAME, w.BED_NUM, w.SURPLUS_BED_NUM
    FROM (SELECT BQID00 AS WARD_ID, BQMC00 AS WARD_NAME, count(*) AS BED_NUM,
                count(*) FILTER (WHERE SFZY00 = '0') AS SURPLUS_BED_NUM
            FROM ZY_CWSZ00 GROUP BY BQID00, BQMC00) w
        CROSS JOIN (SELECT a.ORG_NAME FROM QYZX_ORGNAME a, QYZX_ORGDZ0 b WHERE a.ORG_CODE = b.ZXYYID) o;

-- The SQL log that DataAccessUtil.LogSql writes.
CREATE SEQUENCE SQ_XT_SQLRZ0_ID0000;
CREATE TABLE XT_SQLRZ0 (
    ID0000 numeric PRIMARY KEY,
    YGBH00 numeric,
    YGXM00 varchar(50),
    JSJIP0 varchar(50),
    JSJMAC varchar(50),
    XTDM00 varchar(20),
    SQL000 varchar(4000),
    ZXSJ00 numeric,
    JCID00 numeric,
    BZ0000 varchar(200)
);
