#!/usr/bin/env bash
# 一条命令：装好并启动 MariaDB，建测试用户，然后跑全部测试。以 root 运行。
set -euo pipefail
cd "$(dirname "$0")/.."
export PATH="$PATH:/usr/sbin:/sbin"
ping() { mariadb-admin ping >/dev/null 2>&1; }

if ! command -v mariadbd >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mariadb-server
fi

if ! ping; then
    service mariadb start 2>/dev/null || true
    if ! ping; then
        mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
        nohup mysqld_safe --user=mysql --bind-address=127.0.0.1 >/tmp/obvirex-mariadb.log 2>&1 </dev/null &
    fi
    for i in $(seq 60); do
        ping && break
        [ "$i" = 60 ] && { echo "MariaDB did not start" >&2; exit 1; }
        sleep 1
    done
fi

mariadb <<'SQL'
CREATE USER IF NOT EXISTS 'obvirex'@'localhost' IDENTIFIED BY 'obvirex';
CREATE USER IF NOT EXISTS 'obvirex'@'127.0.0.1' IDENTIFIED BY 'obvirex';
GRANT ALL PRIVILEGES ON *.* TO 'obvirex'@'localhost', 'obvirex'@'127.0.0.1';
SQL

dotnet test tests/ObviRex.Data.Tests
