fx_version 'cerulean'
game 'gta5'

description 'Cash, bank accounts, ATMs and salaries'

client_script 'client/Core.Economy.Client.net.dll'
server_script 'server/Core.Economy.Server.net.dll'

files {
    'client/*.dll'
}
