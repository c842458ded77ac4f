-- 游戏数据库结构. DbUtil首次运行时用此文件在Application.persistentDataPath下建立game.db.
-- 每张表只含游戏查询用到的列; 数据只有启动需要的记录.

-- 防沉迷: 累计在线小时数, 最后下线时间(UTC ticks). 只有一条记录.
create table anti_indulgence (duration real not null default 0, last_time integer not null default 0);
insert into anti_indulgence (duration, last_time) values (0, 0);

-- 本地化
create table localization (cn text, en text);
create table control_map (en text, cn text);
create table level_name (name_cn text, name_en text);
create table loading_tip (id integer primary key, condition integer not null default 0, text_cn text, text_en text);

-- 物品
create table item (id integer primary key, name_cn text, name_en text, desc_cn text, desc_en text, story_cn text, story_en text,
    prefab text, unlock integer not null default 0, price integer not null default 0, limited integer not null default 0,
    quantity integer not null default 0, prob_decrease real not null default 0);
create table item_level_cost (id integer, field text, level integer, value real, cost integer);
create table item_buff (id text primary key, cn text, en text);

-- 武器
create table weapon (name text primary key, category text, prefab text, sale integer not null default 0);
create table weapon_grade (name text, grade text);
create table weapon_level_damage (category text, level integer, lower_min integer, lower_max integer, upper_min integer, upper_max integer);
create table weapon_category (id text primary key, cn text, en text);
create table weapon_description (name_cn text, name_en text, desc_cn text, desc_en text);
create table weapon_buff (id text primary key, cn text, en text);
create table weapon_buff_config (type text, grade text, fields text);
create table third_attack_ratio (grade text primary key, ratio real);

-- 被动技能(遗物)
create table passive_skill (id integer primary key, category integer, name_cn text, name_en text, desc_cn text, desc_en text);
create table skill_level_cost (id integer, level integer, cost integer);
create table skill_category (id integer primary key, name_cn text, name_en text);

-- 音效: 名称 -> Wwise事件名(去掉Play_/Stop_前缀)
create table wwise_event (name text primary key, event text);

insert into localization (cn, en) values
    ('存档', 'Save'),
    ('文件', 'File'),
    ('空', 'Empty'),
    ('删除', 'Delete'),
    ('状态', 'Status'),
    ('冷却时间', 'Cooldown'),
    ('秒', 's'),
    ('攻击力', 'Attack'),
    ('等级', 'Level'),
    ('取消', 'Cancel'),
    ('放弃修改？', 'Discard changes?'),
    ('返回家园？', 'Go back home?'),
    ('退出游戏？', 'Quit the game?');

insert into loading_tip (id, condition, text_cn, text_en) values
    (1, 0, '翻滚可以躲避攻击。', 'Roll to dodge attacks.'),
    (2, 0, '在庇护所可以用遗物解锁新的物品。', 'Unlock new items with relics at the shelter.');

-- 武器词条: 按品质覆盖数据组件的字段 ("字段=值;字段=值"), 及词条描述
insert into weapon_buff_config (type, grade, fields) values
    ('BuffExtraDamage_Handler', 'BLUE', 'RandomExtraDamageMin=0.2;RandomExtraDamageMax=0.2');
insert into weapon_buff (id, cn, en) values
    ('BuffExtraDamage_Handler', '造成{0}%额外伤害', 'Deals {0}% extra damage');

-- 掉落武器: 名称/类别, 可出现的品质, 按等级的伤害区间
insert into weapon (name, category, prefab, sale) values ('SingleSword01', 'SingleHandSword', 'Weapon/SingleSword01', 0);
insert into weapon_grade (name, grade) values ('SingleSword01', 'BLUE');
insert into weapon_level_damage (category, level, lower_min, lower_max, upper_min, upper_max) values ('SingleHandSword', 2, 8, 8, 12, 12);

-- 遗物类别: id 按位组合, 与 PassiveSkillCategory 相同
insert into skill_category (id, name_cn, name_en) values
    (1, '通用', 'General'),
    (2, '单手剑', 'Sword'),
    (4, '双手剑', 'Greatsword'),
    (8, '锤', 'Hammer'),
    (16, '弓', 'Bow'),
    (32, '回力刀', 'Boomerang'),
    (64, '空手道', 'Karate');

-- 遗物 (Resources PassiveSkill/Passive_pickup_0001..0003) 与庇护所的空手道, 弓技能
insert into passive_skill (id, category, name_cn, name_en, desc_cn, desc_en) values
    (1, 1, '震波', 'Shockwave', '剑的第一击同时震伤身边所有的敌人', 'A sword''s opening blow strikes every enemy within reach'),
    (2, 1, '疾足', 'Swift Feet', '离开战斗片刻后移动加快', 'Faster a while after each fight'),
    (3, 1, '怒火', 'Fury', '翻滚后短时间内伤害提高', 'More damage for a while after each roll'),
    (4, 64, '铁掌', 'Iron Palm', '空手时伤害提高', 'More damage barehanded'),
    (5, 16, '穿云箭', 'Piercing Arrow', '箭穿透敌人', 'Arrows pass through enemies');

-- 营地药贩卖的药剂 (类别 5, 用华币购买)
insert into passive_skill (id, category, name_cn, name_en, desc_cn, desc_en) values
    (6, 5, '生命药剂', 'Vitality Potion', '生命上限提高', 'Raises maximum HP'),
    (7, 5, '体力药剂', 'Stamina Potion', '体力恢复加快', 'Stamina comes back faster'),
    (8, 5, '力量药剂', 'Strength Potion', '攻击力提高', 'Raises attack');

-- 技能与药剂: 每级的价格
insert into skill_level_cost (id, level, cost) values (1, 1, 2), (2, 1, 3), (3, 1, 4), (4, 1, 3), (5, 1, 3), (6, 1, 5), (7, 1, 5), (8, 1, 8);

-- 在庇护所用遗物解锁的物品
insert into item (id, name_cn, name_en, desc_cn, desc_en, prefab) values
    (1, '炸弹', 'Bomb', '扔出后爆炸', 'Thrown, it explodes', 'Item_Bomb');

-- 音效: 代码播放的名称
insert into wwise_event (name, event) values
    ('action_kick_barrel', 'Barrel_Kick'),
    ('bow_ready', 'Weapon1_Bow_Ready'),
    ('pot_break', 'IN_crush_Pot'),
    ('ui_menu', 'UI_Menu'),
    ('ui_esc', 'UI_ESC'),
    ('rabbit_repair', 'IN_Rabbithole_repair'),
    ('ui_cursor', 'UI_GB'),
    ('ui_ok', 'UI_QD');
