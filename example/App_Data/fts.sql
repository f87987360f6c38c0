-- 全文检索服务器替代实现的数据（stubs/TPI.cs 在连接时载入）
-- 目录的格式：每章一行（以回车换行分隔），“章名#@@#关键词#页码”

CREATE TABLE cjfdtotal (篇名, 文件名, 光盘号, 页, 页数, 目录, 文件大小, 拼音刊名, 分类号, 密级, DOI);
INSERT INTO cjfdtotal VALUES ('数字图书馆全文下载服务的设计', 'JSJX200501001', 'CJFD2005', '1-12', '12',
	'引言#@@#|全文下载#1-2' || char(13,10) || '下载服务的结构#@@#|计费|权限#3-7' || char(13,10) || '结论#@@#|总结#8-9',
	'356K', 'JSJX', 'TP391', '', '10.3969/j.issn.1000-0001.2005.01.001');
INSERT INTO cjfdtotal VALUES ('期刊全文的分页浏览', 'JSJX200501002', 'CJFD2005', '13-20', '8', '', '120K', 'JSJX', 'TP391', '', '');
INSERT INTO cjfdtotal VALUES ('没有章节标记的目录与三十页全文', 'JSJX200501003', 'CJFD2005', '21-50', '30', '全文', '300K', 'JSJX', 'TP391', '', '');
INSERT INTO cjfdtotal VALUES ('禁止上网期刊中的一篇文章', 'MMXB200502003', 'CJFD2005', '21-25', '5', '', '80K', 'MMXB', 'TN918', '', '');
INSERT INTO cjfdtotal VALUES ('只能邮件发送的期刊文章', 'YJXB200503004', 'CJFD2005', '30-33', '4', '', '60K', 'YJXB', 'R73', '', '');

CREATE TABLE ccndtotal (篇名, 文件名, 光盘号, 页, 页数, 文件大小);

CREATE TABLE cpfdtotal (篇名, 文件名, 光盘号, 页, 页数, 文件大小, 分类号);
INSERT INTO cpfdtotal VALUES ('全国图书馆学术会议论文', 'ZGTS200500012', 'CPFD2005', '45-48', '4', '64K', 'G250');

CREATE TABLE cdmdtotal (题名, 文件名, 光盘号, 页数, 文件大小, 分类号, 密级);
INSERT INTO cdmdtotal VALUES ('全文数据库下载系统研究', '2005012345.nh', 'CDMD2005', '60', '1024K', 'TP311', '');

CREATE TABLE cyfd2008 (年鉴中文名, 篇名, 文件名, 光盘号, 页, 页数, 整刊页数, 文件大小);
INSERT INTO cyfd2008 VALUES ('中国图书馆年鉴2008', '图书馆自动化', 'N2008120045000012', 'CYFD2008', '12-13', '2', '600', '40K');

CREATE TABLE CNKI_百库源数据 (代码, 视图);
INSERT INTO CNKI_百库源数据 VALUES ('CNKI', 'cjfdtotal');
INSERT INTO CNKI_百库源数据 VALUES ('CNKI', 'cpfdtotal');
INSERT INTO CNKI_百库源数据 VALUES ('CNKI', 'cdmdtotal');
INSERT INTO CNKI_百库源数据 VALUES ('CNKI', 'cyfd2008');

CREATE TABLE PRIBEZA_PROHIBIT (拼音刊名, 全禁, 国外禁, 邮件, 条件禁止);
INSERT INTO PRIBEZA_PROHIBIT VALUES ('MMXB', '1', '0', '0', '无');
INSERT INTO PRIBEZA_PROHIBIT VALUES ('YJXB', '0', '0', '1', '无');
