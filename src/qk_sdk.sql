-- 账号服务器的数据库, 用户和表; 以 MariaDB 的 root 身份可以反复载入
CREATE DATABASE IF NOT EXISTS qk;

CREATE USER IF NOT EXISTS 'qk'@'localhost' IDENTIFIED BY 'qk_sdk_pass';
CREATE USER IF NOT EXISTS 'qk'@'127.0.0.1' IDENTIFIED BY 'qk_sdk_pass';
GRANT ALL PRIVILEGES ON qk.* TO 'qk'@'localhost';
GRANT ALL PRIVILEGES ON qk.* TO 'qk'@'127.0.0.1';

CREATE TABLE IF NOT EXISTS qk.qk_sdk
(
    type INT NOT NULL,
    user_id VARCHAR(64) NOT NULL PRIMARY KEY,
    user_name VARCHAR(255) NOT NULL UNIQUE,
    user_pwd CHAR(32) NOT NULL,
    mac_value VARCHAR(255),
    idfa_value VARCHAR(255)
);
